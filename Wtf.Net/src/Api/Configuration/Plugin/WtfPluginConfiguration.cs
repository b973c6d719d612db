/*
 * Describes the plugins to load as a list of entries, each pairing a plugin path with a list of
 * type name strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Wtf.Net.Api.Configuration.Plugin
{

    public sealed class WtfPluginConfiguration
    {

        [JsonProperty("plugins_entries")]
        public IList<WtfPluginEntry> PluginEntries { get; set; }

    }

    public sealed class WtfPluginEntry
    {

        [JsonProperty("plugin_path")]
        public string PluginPath { get; set; }

        /// <summary>
        /// Both lists stay null when their key is missing from the JSON.
        /// </summary>
        [JsonProperty("plugin_types")]
        public IList<string> PluginTypes { get; set; }

    }

}
