/*
 * Links a region id to a trigger id, one pair for each entry in the regionTriggers list.
 */
using Newtonsoft.Json;

namespace Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.RegionTriggers
{
    internal class RegionTriggersMap
    {
        [JsonProperty("regionId")]
        internal uint RegionId { get; set; }

        [JsonProperty("triggerId")]
        internal uint TriggerId { get; set; }
    }
}
