using System.Collections.Generic;
using Newtonsoft.Json;

namespace Prinerel.API.Plugin.Net.Data.Etw
{
    /// <summary>
    /// Settings for one event-tracing file session: its name, size limit, output file and the
    /// providers it records.
    /// </summary>
    internal class ApiFileDataConf
    {
        /// <summary>
        /// The name of the etw session.
        /// </summary>
        [JsonProperty]
        internal string SessionName { get; set; }

        /// <summary>
        /// Maximum file size for etw session.
        /// </summary>
        [JsonProperty]
        internal int MaxFileSize { get; set; }

        /// <summary>
        /// JsonProperty sits above the doc comment here, but it still applies to FilePath.
        /// </summary>
        [JsonProperty]
        /// <summary>
        /// Path to the file where we can store events.
        /// </summary>
        internal string FilePath { get; set; }

        /// <summary>
        /// Configuration for the providers that the local Etw session should be based on.
        /// </summary>
        [JsonProperty]
        internal List<ApiProviderConf> Providers { get; set; }
    }
}
