/*
 * Holds the three boolean flags of a trigger's "overridePolicy" JSON object with value equality,
 * which Trigger relies on when it compares triggers.
 */
using Newtonsoft.Json;
using System;

namespace Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Triggers
{
    internal class OverridePolicy : IEquatable<OverridePolicy>
    {
        [JsonProperty("regions")]
        internal bool IsRegions { get; set; }

        [JsonProperty("parameters")]
        internal bool IsParameters { get; set; }

        [JsonProperty("data")]
        internal bool IsData { get; set; }

        public bool Equals(OverridePolicy overridePolicy)
        {
            if (overridePolicy is null)
                return false;

            if (ReferenceEquals(this, overridePolicy))
                return true;

            return IsRegions == overridePolicy.IsRegions
                   && IsParameters == overridePolicy.IsParameters
                   && IsData == overridePolicy.IsData;
        }

        public override bool Equals(object overridePolicy)
        {
            if (overridePolicy is null)
                return false;

            // Reference identity is a shortcut; the type check that follows rejects subclasses, so
            // only exact OverridePolicy instances reach the flag comparison.
            if (ReferenceEquals(this, overridePolicy))
                return true;

            if (overridePolicy.GetType() != GetType())
                return false;

            return Equals((OverridePolicy) overridePolicy);
        }

        public override int GetHashCode()
        {
            // Folds the flags left to right, multiplying by 397 before each xor, with bools
            // hashing to 1 or 0. Example: regions true, parameters false and data true give 1,
            // then 397 ^ 0 = 397, then 157609 ^ 1 = 157608.
            var hash = IsRegions.GetHashCode();
            hash = (hash * 397) ^ IsParameters.GetHashCode();
            hash = (hash * 397) ^ IsData.GetHashCode();

            return hash;
        }

        public static bool operator ==(OverridePolicy firstOverridePolicy, OverridePolicy secondOverridePolicy)
        {
            return Equals(firstOverridePolicy, secondOverridePolicy);
        }

        public static bool operator !=(OverridePolicy firstOverridePolicy, OverridePolicy secondOverridePolicy)
        {
            return !Equals(firstOverridePolicy, secondOverridePolicy);
        }
    }
}
