using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PRINEREL.PcwData.Net.Configuration
{
    /// <summary>
    /// One performance counter to sample in a session. The fields belong to the counters service and are handed on as they came.
    /// </summary>
    public class CounterConfigData
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; }
    }
}
