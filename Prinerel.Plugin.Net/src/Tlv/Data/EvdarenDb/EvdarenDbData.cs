/*
 * Holds one database as a JSON-mapped object graph: a version string, an info block and lists of
 * config sets, buffers, regions, triggers, region-to-trigger pairs, buffer-to-region pairs and
 * commands. The formatters below turn an instance into TLV bytes through ToTlvData, and the
 * converter builds instances from parsed debug structs.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Buffers;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Commands;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.ConfigSets;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Info;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.RegionTriggers;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Regions;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Triggers;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Usniffer;

namespace Prinerel.Plugin.Net.Tlv.Data.EvdarenDb
{
    internal class EvdarenDbData
    {
        [JsonProperty("version")]
        internal string Version { get; set; } = "3.1";

        [JsonProperty("info")]
        internal InfoData InfoData { get; set; } = null;

        [JsonProperty("configsets")]
        internal List<ConfigSet> ConfigSets { get; set; } = new List<ConfigSet>();

        [JsonProperty("buffers")]
        internal List<EvdarenBuffer> Buffers { get; set; } = new List<EvdarenBuffer>();

        [JsonProperty("regions")]
        internal List<Region> Regions { get; set; } = new List<Region>();

        [JsonProperty("triggers")]
        internal List<Trigger> Triggers { get; set; } = new List<Trigger>();

        [JsonProperty("regionTriggers")]
        internal List<RegionTriggersMap> RegionTriggers { get; set; } = new List<RegionTriggersMap>();

        [JsonProperty("usniffers")]
        internal List<UsnifferMap> Usniffers { get; set; } = new List<UsnifferMap>();

        [JsonProperty("commands")]
        internal List<Command> Commands { get; set; } = new List<Command>();
    }
}
