/*
 * Holds the two boolean flags of a trigger's "matchPolicy" JSON object and gives them value
 * equality, which Trigger uses when it compares whole triggers.
 */
using System;
using Newtonsoft.Json;

namespace Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Triggers
{
    internal class MatchPolicy : IEquatable<MatchPolicy>
    {
        [JsonProperty("timePoint")]
        internal bool IsTimePoint { get; set; }

        [JsonProperty("data")]
        internal bool IsData { get; set; }

        public bool Equals(MatchPolicy matchPolicy)
        {
            if (matchPolicy is null)
                return false;

            if (ReferenceEquals(this, matchPolicy))
                return true;

            return IsTimePoint == matchPolicy.IsTimePoint
                   && IsData == matchPolicy.IsData;
        }

        public override bool Equals(object matchPolicy)
        {
            if (matchPolicy is null)
                return false;

            if (ReferenceEquals(this, matchPolicy))
                return true;

            if (matchPolicy.GetType() != GetType())
                return false;

            return Equals((MatchPolicy) matchPolicy);
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than ^, and a bool hashes to 1 or 0, so the four flag
            // combinations get distinct values: true/true gives 397 ^ 1 = 396, true/false 397,
            // false/true 1 and false/false 0.
            return IsTimePoint.GetHashCode() * 397 ^ IsData.GetHashCode();
        }

        public static bool operator ==(MatchPolicy firstMatchPolicy, MatchPolicy secondMatchPolicy)
        {
            return Equals(firstMatchPolicy, secondMatchPolicy);
        }

        public static bool operator !=(MatchPolicy firstMatchPolicy, MatchPolicy secondMatchPolicy)
        {
            return !Equals(firstMatchPolicy, secondMatchPolicy);
        }
    }
}
