/*
 * JSON shape for one chain in GetSarData: its name, its table index and its band values, already
 * converted to decimal strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Prinerel.Plugin.Net.Diagnostics.WiFi.Data
{
    internal class ChainData
    {
        [JsonProperty]
        internal uint SarTableIndex { get; set; }

        [JsonProperty]
        internal string ChainName { get; set; } = null;

        [JsonProperty]
        internal IDictionary<string, string> SarTableData { get; set; } = null;
    }
}
