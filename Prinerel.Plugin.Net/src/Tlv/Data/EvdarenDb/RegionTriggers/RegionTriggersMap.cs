/*
 * Pairs a region id with a trigger id under value equality: two maps are equal when both ids
 * match, so lists of pairs can be compared or deduplicated by content.
 */
using System;
using Newtonsoft.Json;

namespace Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.RegionTriggers
{
    internal class RegionTriggersMap : IEquatable<RegionTriggersMap>
    {
        [JsonProperty("regionId")]
        internal uint RegionId { get; set; }

        [JsonProperty("triggerId")]
        internal uint TriggerId { get; set; }

        /// <summary>
        /// Checks null first, then reference identity as a shortcut, and only then compares both
        /// ids.
        /// </summary>
        public bool Equals(RegionTriggersMap regionTriggersMap)
        {
            if (regionTriggersMap is null)
                return false;

            if (ReferenceEquals(this, regionTriggersMap))
                return true;

            return RegionId == regionTriggersMap.RegionId
                   && TriggerId == regionTriggersMap.TriggerId;
        }

        public override bool Equals(object regionTriggersMap)
        {
            if (regionTriggersMap is null)
                return false;

            if (ReferenceEquals(this, regionTriggersMap))
                return true;

            // Requires the exact same runtime type, so a subclass instance never equals a base
            // instance.
            if (regionTriggersMap.GetType() != GetType())
                return false;

            return Equals((RegionTriggersMap) regionTriggersMap);
        }

        public override int GetHashCode()
        {
            // Example: RegionId 2 and TriggerId 5 give 794 ^ 5 = 799; ids above int.MaxValue wrap
            // to negative in an unchecked context.
            return ((int)RegionId * 397) ^ (int)TriggerId;
        }

        public static bool operator ==(RegionTriggersMap firstTriggersMap, RegionTriggersMap secondTriggersMap)
        {
            // object.Equals makes two null operands equal and one null operand unequal before it
            // calls the override.
            return Equals(firstTriggersMap, secondTriggersMap);
        }

        public static bool operator !=(RegionTriggersMap firstTriggersMap, RegionTriggersMap secondTriggersMap)
        {
            return !Equals(firstTriggersMap, secondTriggersMap);
        }
    }
}
