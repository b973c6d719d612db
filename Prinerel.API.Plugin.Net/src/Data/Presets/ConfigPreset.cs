/*
 * Small JSON payloads for preset operations: a config file name, a collector name and a force
 * flag.
 */
using System;

using Newtonsoft.Json;

namespace Prinerel.API.Plugin.Net.Data.Presets
{
    internal class ConfigCustomEvdarenData
    {
        [JsonProperty("config_file")]
        internal String ConfigFile { get; set; } = null;
    }

    internal class EnableDisableIcpsCollectorData
    {
        [JsonProperty("name")]
        internal String Name { get; set; }
    }

    internal class InitConfigData
    {
        /// <summary>
        /// Stays false when the key is absent.
        /// </summary>
        [JsonProperty("force")]
        public Boolean Force { get; set; } = false;
    }
}
