/*
 * Holds a region name and version with value equality. Two descriptors match when RegionName is
 * ordinally equal (two nulls also match) and Version is equal. GetHashCode mixes the same two
 * fields, so equal descriptors hash alike.
 */
using System;

namespace Evdaren.Data.Region
{
    public class EvdarenRegionHeaderDescriptor : IEquatable<EvdarenRegionHeaderDescriptor>
    {
        public int Version { get; set; }
        public string RegionName { get; set; }

        public bool Equals(EvdarenRegionHeaderDescriptor other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return string.Equals(this.RegionName, other.RegionName) && this.Version == other.Version;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires an exact type match, so equality between a base and a derived instance
            // stays symmetric.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((EvdarenRegionHeaderDescriptor) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null name contributes 0, so the hash is just Version; e.g. Version 3 with no
                // name hashes to 3.
                return ((this.RegionName != null ? this.RegionName.GetHashCode() : 0)*397) ^ this.Version;
            }
        }

        /// <summary>
        /// Resolves to the static object.Equals, so two nulls compare equal and a single null
        /// compares unequal without throwing.
        /// </summary>
        public static bool operator ==(EvdarenRegionHeaderDescriptor left, EvdarenRegionHeaderDescriptor right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(EvdarenRegionHeaderDescriptor left, EvdarenRegionHeaderDescriptor right)
        {
            return !Equals(left, right);
        }
    }
}
