using Newtonsoft.Json;

namespace Prinerel.API.Plugin.Net.Data.Presets
{
    /// <summary>
    /// Public preset shape; its fields serialize under their property names, unlike
    /// InternalPresetData.
    /// </summary>
    internal class ApiPresetData
    {
        /// <summary>
        /// Name of the preset.
        /// </summary>
        [JsonProperty]
        internal string Name { get; set; }

        /// <summary>
        /// The guid coresponding to an ISV preset, or the % capture level. 
        /// </summary>
        [JsonProperty]
        internal string PresetId { get; set; }
    }
}
