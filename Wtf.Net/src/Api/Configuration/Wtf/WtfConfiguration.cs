/*
 * Forms the root of the configuration JSON, nesting one section object under each of the keys
 * actorsystem, broker, discovery, gtw and log. A key missing from the file leaves its section
 * null, so code that reads a section must allow for null.
 */
using Newtonsoft.Json;
using Wtf.Net.Api.Configuration.Broker;
using Wtf.Net.Api.Configuration.Discovery;
using Wtf.Net.Api.Configuration.GateWay;
using Wtf.Net.Api.Configuration.Log;
using Wtf.Net.Api.Configuration.System;

namespace Wtf.Net.Api.Configuration.Wtf
{

    public sealed class WtfConfiguration
    {

        [JsonProperty("actorsystem")]
        public ActorSystemConfig ActorSystemConfig { get; set; }

        [JsonProperty("broker")]
        public BrokerConfig BrokerConfig { get; set; }

        [JsonProperty("discovery")]
        public DiscoveryConfig DiscoveryConfig { get; set; }

        [JsonProperty("gtw")]
        public GateWayConfig GateWayConfig { get; set; }

        [JsonProperty("log")]
        public LogConfig LogConfig { get; set; }

    }

}
