/*
 * JSON shapes for a dump start event and a dump stop event. Every field is a string that defaults
 * to null, so a key missing from the JSON leaves its property null after deserialization.
 */
using Newtonsoft.Json;

namespace Prinerel.API.Plugin.Net.Data.Dump
{
    internal class StartEvent
    {
        [JsonProperty("eventReason")]
        internal string EventReason { get; set; } = null;

        /// <summary>
        /// Bound to the short key "mdt".
        /// </summary>
        [JsonProperty("mdt")]
        internal string MultiTriggerDut { get; set; } = null;

        [JsonProperty("host")]
        internal string Host { get; set; } = null;
    }

    internal class StopEvent
    {
        [JsonProperty("eventReason")]
        internal string EventReason { get; set; } = null;

        [JsonProperty("eventId")]
        internal string EventID { get; set; } = null;

        [JsonProperty("data1")]
        internal string Data1 { get; set; } = null;

        [JsonProperty("data2")]
        internal string Data2 { get; set; } = null;

        [JsonProperty("data3")]
        internal string Data3 { get; set; } = null;
    }
}
