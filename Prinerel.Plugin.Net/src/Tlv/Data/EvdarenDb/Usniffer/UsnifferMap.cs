/*
 * Pairs a buffer id with a region id under value equality: two maps are equal exactly when both
 * ids match, and the hash uses the same two fields.
 */
using System;
using Newtonsoft.Json;

namespace Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Usniffer
{
    internal class UsnifferMap : IEquatable<UsnifferMap>
    {
        [JsonProperty("bufferId")]
        internal uint BufferId { get; set; }

        [JsonProperty("regionId")]
        internal uint RegionId { get; set; }

        public bool Equals(UsnifferMap usnifferMap)
        {
            if (usnifferMap is null)
                return false;

            if (ReferenceEquals(this, usnifferMap))
                return true;

            return BufferId == usnifferMap.BufferId
                   && RegionId == usnifferMap.RegionId;
        }

        /// <summary>
        /// Rejects null and any object whose runtime type is not exactly UsnifferMap before it
        /// compares ids.
        /// </summary>
        public override bool Equals(object usnifferMap)
        {
            if (usnifferMap is null)
                return false;

            if (ReferenceEquals(this, usnifferMap))
                return true;

            if (usnifferMap.GetType() != GetType())
                return false;

            return Equals((UsnifferMap) usnifferMap);
        }

        public override int GetHashCode()
        {
            // Example: BufferId 1 and RegionId 3 give 397 ^ 3 = 398, while swapping them gives
            // 1191 ^ 1 = 1190, so the order of the fields matters.
            return ((int)BufferId * 397) ^ (int)RegionId;
        }

        /// <summary>
        /// object.Equals makes two null operands equal and one null operand unequal.
        /// </summary>
        public static bool operator ==(UsnifferMap firstUsnifferMap, UsnifferMap secondUsnifferMap)
        {
            return Equals(firstUsnifferMap, secondUsnifferMap);
        }

        public static bool operator !=(UsnifferMap firstUsnifferMap, UsnifferMap secondUsnifferMap)
        {
            return !Equals(firstUsnifferMap, secondUsnifferMap);
        }
    }
}
