using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PRINEREL.PcwData.Net.Configuration
{
    /// <summary>
    /// The counters and settings of a sampling session. The fields belong to the counters service and are handed on as they came.
    /// </summary>
    public class CountersConfiguration
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; }
    }
}
