/*
 * Holds discovery settings read by Newtonsoft.Json: two address strings and two integers whose
 * keys name a deadline and an interval.
 */
using Newtonsoft.Json;

namespace Wtf.Net.Api.Configuration.Discovery
{

    public sealed class DiscoveryConfig
    {

        [JsonProperty("discovery_address")]
        public string DiscoveryAddress { get; set; }

        /// <summary>
        /// A key missing from the JSON leaves this integer at zero.
        /// </summary>
        [JsonProperty("discovery_deadline")]
        public int DiscoveryDeadLine { get; set; }

        [JsonProperty("discovery_interval")]
        public int DiscoveryInterval { get; set; }

        [JsonProperty("resolve_address")]
        public string ResolveAddress { get; set; }

    }

}
