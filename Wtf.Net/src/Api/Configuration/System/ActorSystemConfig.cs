/*
 * Holds actor system settings read by Newtonsoft.Json: six address strings and an api string.
 */
using Newtonsoft.Json;

namespace Wtf.Net.Api.Configuration.System
{

    public sealed class ActorSystemConfig
    {

        [JsonProperty("discovery_address")]
        public string DiscoveryAddress { get; set; }

        [JsonProperty("host_address")]
        public string HostAddress { get; set; }

        /// <summary>
        /// The property is named PublishAddress but its JSON key is pub_address; the file must use
        /// the key, not the property name.
        /// </summary>
        [JsonProperty("pub_address")]
        public string PublishAddress { get; set; }

        [JsonProperty("resolve_address")]
        public string ResolveAddress { get; set; }

        [JsonProperty("send_address")]
        public string SendAddress { get; set; }

        [JsonProperty("sub_address")]
        public string SubAddress { get; set; }

        [JsonProperty("api")]
        public string Api { get; set; }

    }

}
