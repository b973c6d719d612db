/*
 * Header of the Evdaren database JSON: the domain, the advanced-view and d3debug flags, a name, a
 * command id stored under the key hcmdId, and token flags that start as a new default TokenFlags
 * instance.
 */
using Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.Tokens;

using Newtonsoft.Json;

namespace Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.Info
{
    internal class InfoData
    {
        [JsonProperty("domain")]
        internal uint Domain { get; set; }

        [JsonProperty("advancedView")]
        internal bool AdvancedView { get; set; }

        [JsonProperty("name")]
        internal string Name { get; set; }

        [JsonProperty("hcmdId")]
        internal uint HostCommandId { get; set; }

        [JsonProperty("d3debug")]
        internal bool IsD3debug { get; set; }

        [JsonProperty("tokenFlags")]
        internal TokenFlags TokenFlags { get; set; } = new TokenFlags();
    }
}
