/*
 * Holds one info record that Newtonsoft.Json reads from or writes to JSON, with each property
 * bound to its JSON key by its attribute.
 */
using Newtonsoft.Json;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Tokens;

namespace Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Info
{
    internal class InfoData
    {
        [JsonProperty("domain")]
        internal uint Domain { get; set; }

        /// <summary>
        /// Stays null when the JSON has no "name" key.
        /// </summary>
        [JsonProperty("name")]
        internal string Name { get; set; } = null;

        [JsonProperty("advancedView")]
        internal bool AdvancedView { set; get; }

        [JsonProperty("hcmdId")]
        internal uint HostCommandId { set; get; }

        [JsonProperty("d3debug")]
        internal bool IsD3debug { set; get; }

        [JsonProperty("imageType")]
        internal uint ImageType { set; get; }


        /// <summary>
        /// Starts as a new instance, so it is not null when the JSON omits "tokenFlags".
        /// </summary>
        [JsonProperty("tokenFlags")]
        internal TokenFlags TokenFlags { set; get; } = new TokenFlags();
    }

}
