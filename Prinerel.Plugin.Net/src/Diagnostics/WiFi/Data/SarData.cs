/*
 * Top-level JSON result of GetSarData: the upper-cased sensor type and subtype, plus a chain list
 * that stays empty when the reply has no sensor info.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Prinerel.Plugin.Net.Diagnostics.WiFi.Data
{
    internal class SarData
    {
        [JsonProperty]
        internal string SensorType { get; set; } = null;

        [JsonProperty]
        internal string SensorSubType { get; set; } = null;

        [JsonProperty]
        internal IEnumerable<ChainData> Chains { get; set; } = null;
    }
}
