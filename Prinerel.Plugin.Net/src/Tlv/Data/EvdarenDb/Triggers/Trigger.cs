/*
 * Describes one trigger through numeric settings such as domain, time point, reason, masks, delays
 * and limits, two nested policy objects and a data string, all mapped to JSON keys, plus a region
 * id list kept outside the JSON. Equality and hashing cover every serialized field except
 * TriggerId. They compare the nested policies by their own value equality and the data string
 * ignoring case, so two triggers with different ids but the same settings compare equal and hash
 * alike.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Triggers
{
    internal class Trigger : IEquatable<Trigger>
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
        /// Null when the JSON omits it; Equals and GetHashCode both accept null here.
        /// </summary>
        [JsonProperty("matchPolicy")]
        internal MatchPolicy MatchPolicy { get; set; } = null;

        [JsonProperty("overridePolicy")]
        internal OverridePolicy OverridePolicy { get; set; } = null;

        [JsonProperty("triggerPolicyMask")]
        internal uint TriggerPolicyMask { get; set; }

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
        internal string Data { get; set; } = null;

        /// <summary>
        /// Public and marked JsonIgnore, so it is never written to or read from the JSON and plays
        /// no part in equality.
        /// </summary>
        [JsonIgnore]
        public List<uint> RegionIds { get; set; } = new List<uint>();

        public bool Equals(Trigger trigger)
        {
            if (trigger is null)
                return false;

            if (ReferenceEquals(this, trigger))
                return true;

            // TriggerId and RegionIds are not compared. The policies go through static
            // object.Equals, which treats two nulls as equal and otherwise calls the value Equals
            // of MatchPolicy or OverridePolicy.
            return Domain == trigger.Domain
                   && TimePoint == trigger.TimePoint
                   && TriggerReason == trigger.TriggerReason
                   && Equals(MatchPolicy, trigger.MatchPolicy)
                   && Equals(OverridePolicy, trigger.OverridePolicy)
                   && TriggerPolicyMask == trigger.TriggerPolicyMask
                   && DumpDelayUsec == trigger.DumpDelayUsec
                   && OccurrencesLimit == trigger.OccurrencesLimit
                   && StopDumpLimit == trigger.StopDumpLimit
                   && IgnoreConsecUsec == trigger.IgnoreConsecUsec
                   && ResetFwMask == trigger.ResetFwMask
                   && MultiDutTrigger == trigger.MultiDutTrigger
                   && String.Equals(Data, trigger.Data, StringComparison.InvariantCultureIgnoreCase);
        }

        public override bool Equals(object trigger)
        {
            if (trigger is null)
                return false;

            if (ReferenceEquals(this, trigger))
                return true;

            if (trigger.GetType() != GetType())
                return false;

            return Equals((Trigger) trigger);
        }

        /// <summary>
        /// Each step multiplies the running value by 397 and xors in the next field, in the same
        /// field order as Equals. uint fields cast to int wrap above int.MaxValue, and the
        /// multiplication overflows silently in an unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = (int) Domain;
            hash = (hash * 397) ^ (int) TimePoint;
            hash = (hash * 397) ^ (int) TriggerReason;
            // A missing policy contributes 0, which matches Equals, where two null policies count
            // as equal.
            hash = (hash * 397) ^ (MatchPolicy?.GetHashCode() ?? 0);
            hash = (hash * 397) ^ (OverridePolicy?.GetHashCode() ?? 0);
            hash = (hash * 397) ^ (int) TriggerPolicyMask;
            hash = (hash * 397) ^ (int) DumpDelayUsec;
            hash = (hash * 397) ^ (int) OccurrencesLimit;
            hash = (hash * 397) ^ (int) StopDumpLimit;
            hash = (hash * 397) ^ (int) IgnoreConsecUsec;
            hash = (hash * 397) ^ (int) ResetFwMask;
            hash = (hash * 397) ^ (int) MultiDutTrigger;
            // Uses the case-insensitive invariant comparer, so "AB" and "ab", which Equals treats
            // as equal, hash alike.
            hash = (hash * 397) ^ (Data == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(Data));
            
            return hash;
        }

        public static bool operator ==(Trigger firstTrigger, Trigger secondTrigger)
        {
            return Equals(firstTrigger, secondTrigger);
        }

        public static bool operator !=(Trigger firstTrigger, Trigger secondTrigger)
        {
            return !Equals(firstTrigger, secondTrigger);
        }
    }
}
