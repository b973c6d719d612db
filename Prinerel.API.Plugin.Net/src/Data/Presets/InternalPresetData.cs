using Newtonsoft.Json;

namespace Prinerel.API.Plugin.Net.Data.Presets
{
    /// <summary>
    /// Service-side preset shape whose identifier travels under the "preset_id" JSON key.
    /// </summary>
    internal class InternalPresetData
    {
        /// <summary>
        /// Name of the preset.
        /// </summary>
        [JsonProperty]
        internal string Name { get; set; }

        /// <summary>
        /// The guid coresponding to an ISV preset, or the % capture level. 
        /// </summary>
        [JsonProperty("preset_id")]
        internal string PresetId { get; set; }
    }
}
