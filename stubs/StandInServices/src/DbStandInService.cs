// Stand-in for the device's settings store ("db"), another program's actor: a real in-memory
// key/value store. Its first contents come from db.json (an object of keys and values) in the
// folder named by WTF_STANDIN_DIR, when that file exists.
using System.Collections.Concurrent;
using System.IO;
using Newtonsoft.Json.Linq;
using WiFi.Core.StandIn;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;

namespace StandIn.Services
{
    [ServiceBinding("db")]
    internal class DbStandInService : IWtfService
    {
        private readonly ConcurrentDictionary<string, JToken> m_Values = new();

        public void OnServiceBind(IServiceContext serviceContext)
        {
            var initialValuesFile = StandInFiles.GetPath("db.json");
            if (File.Exists(initialValuesFile))
            {
                foreach (var value in JObject.Parse(File.ReadAllText(initialValuesFile)))
                {
                    m_Values[value.Key] = value.Value;
                }
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// {"key"} -> the stored value, or null for a key never put.
        /// </summary>
        [ServiceEndPointUrl("get")]
        internal JToken Get(JObject request)
        {
            return m_Values.TryGetValue((string)request["key"], out var value) ? value : null;
        }

        /// <summary>
        /// {"key","value"} -> stores the value and answers it.
        /// </summary>
        [ServiceEndPointUrl("put")]
        internal JToken Put(JObject request)
        {
            return m_Values[(string)request["key"]] = request["value"];
        }
    }
}
