/*
 * Pairs the operation results of a config step and a start step under "config" and "start"; each
 * stays null until it is set.
 */
using Newtonsoft.Json;

using Prinerel.Data.Message;

namespace Prinerel.API.Plugin.Net.Data.Presets.Custom.Bt
{
    internal class SetConfigAndStartResponse
    {
        [JsonProperty("config")]
        public OperationMessage Config { get; set; } = null;

        [JsonProperty("start")]
        public OperationMessage Start { get; set; } = null;
    }
}
