using System.Collections.Generic;
using Newtonsoft.Json;

namespace Prinerel.API.Plugin.Net.Data.Etw
{
    /// <summary>
    /// One trace file to parse, together with the provider ids whose events should be read from it.
    /// </summary>
    internal class EtwFileParseData
    {
        /// <summary>
        /// The name of the file that should be used for the parsing.
        /// </summary>
        [JsonProperty]
        internal string EtlFilePath { get; set; }

        /// <summary>
        /// A list of the providers that should be used for eonsuimping events.
        /// </summary>
        [JsonProperty]
        internal IList<string> Providers { get; set; }
    }
}
