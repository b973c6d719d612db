/*
 * Root object of the Evdaren database JSON. It holds an info header, a format version string, and
 * one list each of config sets, buffers, regions, triggers, region-to-trigger links, usniffer
 * links and commands. Every list starts empty, so a fresh instance serializes arrays rather than
 * nulls, while InfoData stays null until it is assigned.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

using Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.Buffers;
using Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.Commands;
using Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.Info;
using Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.RegionTriggers;
using Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.Regions;
using Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.Triggers;
using Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.Usniffer;

namespace Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb
{
    internal class EvdarenDbData
    {
        [JsonProperty("info")]
        internal InfoData InfoData { get; set; }

        /// <summary>
        /// Defaults to "3.0" unless incoming JSON or the caller sets another value.
        /// </summary>
        [JsonProperty("version")]
        internal string Version { get; set; } = "3.0";

        /// <summary>
        /// No using directive imports the ConfigSets namespace, so the type is qualified relative
        /// to the enclosing EvdarenDb namespace.
        /// </summary>
        [JsonProperty("configsets")]
        internal List<ConfigSets.ConfigSet> ConfigSets { get; set; } = new List<ConfigSets.ConfigSet>();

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
