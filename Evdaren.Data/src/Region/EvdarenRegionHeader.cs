/*
 * Holds a region header as five values with field-by-field equality. Equals, GetHashCode and the
 * == and != operators all use the same fields, so two headers with the same values compare and
 * hash the same. The nested descriptor takes part through its own value equality.
 */
using System;

namespace Evdaren.Data.Region
{
    public class EvdarenRegionHeader : IEquatable<EvdarenRegionHeader>
    {
        public int RegionType { get; set; }
        public int Length { get; set; }
        public int RegionId { get; set; }
        public int NumberOfRanges { get; set; }
        public EvdarenRegionHeaderDescriptor HeaderDescriptor { get; set; }

        public bool Equals(EvdarenRegionHeader other)
        {
            // `other == null` goes through the overloaded operator, which defers to object.Equals.
            // That checks references and nulls before any virtual call, so this never recurses.
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The static object.Equals used for HeaderDescriptor treats two null descriptors as
            // equal, and otherwise calls the descriptor's own Equals override.
            return Equals(this.HeaderDescriptor, other.HeaderDescriptor) && this.Length == other.Length && this.NumberOfRanges == other.NumberOfRanges && this.RegionId == other.RegionId && this.RegionType == other.RegionType;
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
            // Requires an exact type match, so a derived instance never equals a base one and
            // a.Equals(b) stays the same as b.Equals(a).
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((EvdarenRegionHeader) obj);
        }

        public override int GetHashCode()
        {
            // Multiplies by 397 and XORs in each field that Equals compares. Unchecked lets the
            // products wrap instead of throwing. E.g. a null descriptor and Length 5 give 0*397^5
            // = 5 after two steps.
            unchecked
            {
                var hashCode = (this.HeaderDescriptor != null ? this.HeaderDescriptor.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ this.Length;
                hashCode = (hashCode * 397) ^ this.NumberOfRanges;
                hashCode = (hashCode * 397) ^ this.RegionId;
                hashCode = (hashCode * 397) ^ this.RegionType;
                return hashCode;
            }
        }

        public static bool operator ==(EvdarenRegionHeader left, EvdarenRegionHeader right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(EvdarenRegionHeader left, EvdarenRegionHeader right)
        {
            return !Equals(left, right);
        }
    }
}
