/*
 * Holds three broker address strings, each read by Newtonsoft.Json from the snake_case key named
 * in its attribute.
 */
using Newtonsoft.Json;

namespace Wtf.Net.Api.Configuration.Broker
{

    public sealed class BrokerConfig
    {

        [JsonProperty("out_address")]
        public string OutAddress { get; set; }

        [JsonProperty("pub_address")]
        public string PubAddress { get; set; }

        [JsonProperty("send_address")]
        public string SendAddress { get; set; }

    }

}
