using System.Collections.Generic;
using Newtonsoft.Json;

namespace Prinerel.API.Plugin.Net.Data.Etw
{
    /// <summary>
    /// One provider to enable in a session, with event ids whose events are to be dropped.
    /// </summary>
    internal class ApiProviderConf
    {
        /// <summary>
        /// Provider id for the provider that should be registered for the specific file session.
        /// </summary>
        [JsonProperty]
        internal string ProviderId { get; set; }

        /// <summary>
        /// An array that contains events that should be ignored.
        /// </summary>
        [JsonProperty]
        internal IEnumerable<int> EventsToIgnore { get; set; }
    }
}
