/*
 * JSON types for one trigger in the Evdaren database. Trigger holds ids, a time point, a reason,
 * delays, limits, masks and a data string, plus two nested policy objects made of boolean
 * switches.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.Triggers
{
    /// <summary>
    /// Serialized under matchPolicy; both switches default to false.
    /// </summary>
    internal class MatchPolicy
    {
        [JsonProperty("timePoint")]
        internal bool IsTimePoint { get; set; } = false;

        [JsonProperty("data")]
        internal bool IsData { get; set; } = false;
    }

    /// <summary>
    /// Serialized under overridePolicy; all three switches default to false.
    /// </summary>
    internal class OverridePolicy
    {
        [JsonProperty("regions")]
        internal bool IsRegions { get; set; } = false;

        [JsonProperty("parameters")]
        internal bool IsParameters { get; set; } = false;

        [JsonProperty("data")]
        internal bool IsData { get; set; } = false;
    }

    internal class Trigger
    {
        [JsonProperty("domain")]
        internal uint Domain { get; set; }

        [JsonProperty("triggerId")]
        internal uint TriggerId { get; set; }

        [JsonProperty("timePoint")]
        internal uint TimePoint { get; set; }

        [JsonProperty("triggerReason")]
        internal uint TriggerReason { get; set; }

        /// <summary>
        /// Unlike the lists elsewhere, neither policy has an initializer, so both stay null, and
        /// serialize as null, until they are set.
        /// </summary>
        [JsonProperty("matchPolicy")]
        internal MatchPolicy MatchPolicy { get; set; }

        [JsonProperty("overridePolicy")]
        internal OverridePolicy OverridePolicy { get; set; }

        [JsonProperty("dumpDelayUsec")]
        internal uint DumpDelayUsec { get; set; }

        [JsonProperty("occurrencesLimit")]
        internal uint OccurrencesLimit { get; set; }

        [JsonProperty("stopDumpLimit")]
        internal uint StopDumpLimit { get; set; }

        [JsonProperty("ignoreConsecUsec")]
        internal uint IgnoreConsecUsec { get; set; }

        [JsonProperty("resetFwMask")]
        internal uint ResetFwMask { get; set; }

        [JsonProperty("multiDutTrigger")]
        internal uint MultiDutTrigger { get; set; }

        [JsonProperty("data")]
        internal string Data { get; set; }

        /// <summary>
        /// Ignored by JSON and get-only, so it never round-trips, and it can only be filled in
        /// place through the list itself.
        /// </summary>
        [JsonIgnore]
        internal List<uint> RegionIds { get; } = new List<uint>();
    }
}
