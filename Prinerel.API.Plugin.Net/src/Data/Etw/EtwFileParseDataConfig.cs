using System.Collections.Generic;
using Newtonsoft.Json;

namespace Prinerel.API.Plugin.Net.Data.Etw
{
    /// <summary>
    /// Groups several file parse requests into one message.
    /// </summary>
    internal class EtwFileParseDataConfig
    {
        /// <summary>
        /// A Collection of ParseData Objects.
        /// </summary>
        [JsonProperty]
        internal IEnumerable<EtwFileParseData> ParseData { get; set; }
    }
}
