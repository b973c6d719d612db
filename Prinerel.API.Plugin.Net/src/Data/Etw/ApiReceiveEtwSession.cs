using Newtonsoft.Json;

namespace Prinerel.API.Plugin.Net.Data.Etw
{
    /// <summary>
    /// Names an existing tracing session when asking for its events.
    /// </summary>
    internal class ApiReceiveEtwSession
    {
        /// <summary>
        /// The name of the etw session.
        /// </summary>
        [JsonProperty]
        internal string SessionName { get; set; }
    }
}
