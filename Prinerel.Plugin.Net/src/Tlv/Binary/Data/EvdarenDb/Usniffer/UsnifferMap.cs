/*
 * Links a buffer id to a region id, one pair for each entry in the usniffers list.
 */
using Newtonsoft.Json;

namespace Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.Usniffer
{
    internal class UsnifferMap
    {
        [JsonProperty("bufferId")]
        internal uint BufferId { get; set; }

        [JsonProperty("regionId")]
        internal uint RegionId { get; set; }
    }
}
