/*
 * JSON request naming a preset. force_set and init are strings defaulting to "false", not
 * booleans, and preset_name defaults to "None".
 */
using Newtonsoft.Json;

namespace Prinerel.API.Plugin.Net.Data.Presets.Custom.Bt
{
    internal class PresetConfigData
    {
        [JsonProperty("preset_name")]
        public string PresetName { get; set; } = "None";

        [JsonProperty("force_set")]
        public string ForceSet { get; set; } = "false";

        [JsonProperty("init")]
        public string Init { get; set; } = "false";
    }
}
