/*
 * Address and value string pair with value equality, so whole lists of pairs can be compared and
 * hashed by ConfigSet.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Address
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class AddressMap : IEquatable<AddressMap>
    {
        [JsonProperty("address")]
        internal string Address { get; set; } = null;

        [JsonProperty("value")]
        internal string Value { get; set; } = null;

        /// <inheritdoc />
        public bool Equals(AddressMap addressMap)
        {
            if (addressMap is null)
                return false;

            if (ReferenceEquals(this, addressMap))
                return true;

            // Plain string equality: ordinal and case-sensitive, and two null fields count as
            // equal.
            return Address == addressMap.Address && Value == addressMap.Value;
        }

        /// <inheritdoc />
        public override bool Equals(object addressMap)
        {
            if (addressMap is null)
                return false;

            if (ReferenceEquals(this, addressMap))
                return true;

            return addressMap.GetType() == GetType() && Equals((AddressMap) addressMap);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                // A null field hashes as 0, as Equals accepts nulls.
                return ((Address?.GetHashCode() ?? 0) * 397) ^ (Value?.GetHashCode() ?? 0);
            }
        }

        /// <summary>
        /// Calls the static object.Equals, which returns true for two nulls and false for one null
        /// before reaching the override.
        /// </summary>
        public static bool operator ==(AddressMap firstAddressMap, AddressMap secondAddressMap)
        {
            return Equals(firstAddressMap, secondAddressMap);
        }

        public static bool operator !=(AddressMap firstAddressMap, AddressMap secondAddressMap)
        {
            return !Equals(firstAddressMap, secondAddressMap);
        }
    }
}
