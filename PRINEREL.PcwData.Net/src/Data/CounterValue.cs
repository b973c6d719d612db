using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PRINEREL.PcwData.Net.Data
{
    /// <summary>
    /// One sampled value of a counter. The fields belong to the counters service and are handed on as they came.
    /// </summary>
    public class CounterValue
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; }
    }
}
