using System.Collections.Generic;
using Newtonsoft.Json;

namespace Prinerel.API.Plugin.Net.Data.Etw
{
    /// <summary>
    /// One captured tracing event; the raw payload is kept as bytes and not decoded here.
    /// </summary>
    internal class EtwEvent
    {
        /// <summary>
        /// The unique guid for the specific event that was captured.
        /// </summary>
        [JsonProperty]
        internal string ProviderGuid { get; set; }

        /// <summary>
        /// The system time of the machine for the specific event.
        /// </summary>
        [JsonProperty]
        internal long SystemTime { get; set; }

        /// <summary>
        /// The event id of the event congfigured in the provider.
        /// </summary>
        [JsonProperty]
        internal int EventId { get; set; }

        /// <summary>
        /// The event version that was captured from the triggered event.
        /// </summary>
        [JsonProperty]
        internal int EventVersion { get; set; }

        /// <summary>
        /// The byted data that was received in the captured event.
        /// </summary>
        [JsonProperty]
        internal IEnumerable<byte> EventData { get; set; }
    }
}
