/*
 * Configuration set read from JSON, with value equality over its scalar fields and its ordered
 * address list. Reordering Addresses changes both equality and the hash.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Newtonsoft.Json;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Address;

namespace Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.ConfigSets
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class ConfigSet : IEquatable<ConfigSet>
    {
        [JsonProperty("configsetId")]
        internal uint ConfigSetId { get; set; }

        [JsonProperty("domain")]
        internal uint Domain { get; set; }

        [JsonProperty("timePoint")]
        internal uint TimePoint { get; set; }

        [JsonProperty("configSetType")]
        internal uint ConfigSetType { get; set; }

        /// <summary>
        /// Defaults to true when the JSON omits it.
        /// </summary>
        [JsonProperty("showAddressOffset")]
        internal bool ShowAddressOffset { get; set; } = true;

        [JsonProperty("addressOffset")]
        internal string AddressOffset { get; set; } = null;

        [JsonProperty("address")]
        internal List<AddressMap> Addresses { get; set; } = new List<AddressMap>();

        /// <inheritdoc />
        public bool Equals(ConfigSet configSet)
        {
            if (configSet is null)
                return false;

            if (ReferenceEquals(this, configSet))
                return true;

            // AddressOffset uses ordinal, case-sensitive equality, and SequenceEqual compares the
            // addresses pairwise with AddressMap.Equals, so order and count matter.
            return ConfigSetId == configSet.ConfigSetId && Domain == configSet.Domain && TimePoint == configSet.TimePoint && ConfigSetType == configSet.ConfigSetType && ShowAddressOffset == configSet.ShowAddressOffset && AddressOffset == configSet.AddressOffset && Addresses.SequenceEqual(configSet.Addresses);
        }

        /// <inheritdoc />
        public override bool Equals(object configSet)
        {
            if (configSet is null)
                return false;

            if (ReferenceEquals(this, configSet))
                return true;

            return configSet.GetType() == GetType() && Equals((ConfigSet) configSet);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                // Same 397 multiply-and-xor chain as EvdarenBuffer; a null AddressOffset
                // contributes 0.
                var hashCode = (int) ConfigSetId;
                hashCode = hashCode * 397 ^ (int) Domain;
                hashCode = hashCode * 397 ^ (int) TimePoint;
                hashCode = hashCode * 397 ^ (int) ConfigSetType;
                hashCode = hashCode * 397 ^ ShowAddressOffset.GetHashCode();
                hashCode = hashCode * 397 ^ (AddressOffset != null ? AddressOffset.GetHashCode() : 0);
                // The addresses are hashed in order, as Equals compares them.
                hashCode = Addresses.Aggregate(hashCode, (hash, address) => hash * 397 ^ address.GetHashCode());
                return hashCode;
            }
        }

        public static bool operator ==(ConfigSet firstConfigSet, ConfigSet secondConfigSet)
        {
            return Equals(firstConfigSet, secondConfigSet);
        }

        public static bool operator !=(ConfigSet firstConfigSet, ConfigSet secondConfigSet)
        {
            return !Equals(firstConfigSet, secondConfigSet);
        }
    }
}
