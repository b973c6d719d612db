using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PRINEREL.PcwData.Net.Data
{
    /// <summary>
    /// Names a running sampling session. The fields belong to the counters service and are handed on as they came.
    /// </summary>
    public class SessionData
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; }
    }
}
