/*
 * JSON record for one region: its domain, id, type and name, a free-form configuration object, and
 * the ids of the triggers it refers to.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.Regions
{
    internal class Region
    {
        [JsonProperty("domain")]
        internal uint Domain { get; set; }

        [JsonProperty("regionId")]
        internal uint RegionId { get; set; }

        [JsonProperty("type")]
        internal uint Type { get; set; }

        [JsonProperty("name")]
        internal string Name { get; set; }

        /// <summary>
        /// Kept as a raw JObject so a configuration of any shape passes through unchanged.
        /// </summary>
        [JsonProperty("configuration")]
        internal JObject Configuration { get; set; }

        /// <summary>
        /// Never serialized, so it exists only on the in-memory object.
        /// </summary>
        [JsonIgnore]
        internal uint TlvId { get; set; }

        [JsonProperty("triggers")]
        internal List<uint> Triggers { get; set; } = new List<uint>();
    }
}
