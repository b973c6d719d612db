using Newtonsoft.Json;

namespace Prinerel.API.Plugin.Net.Data.Dump
{
    /// <summary>
    /// Reports why a session stopped, read from the camel case "stopReason" key.
    /// </summary>
    internal class StopMessage
    {
        /// <summary>
        /// Stop reason, it can be either FailedToKIll, etwSessionEnded, CommandEnded.
        /// </summary>
        [JsonProperty("stopReason")]
        internal string StopReason { get; set; }
    }
}
