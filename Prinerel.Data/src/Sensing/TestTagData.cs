using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Prinerel.Data.Sensing
{
    /// <summary>
    /// A test tag for the sensing log; it is handed on to the sensing service as it came.
    /// </summary>
    public class TestTagData
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; }
    }
}
