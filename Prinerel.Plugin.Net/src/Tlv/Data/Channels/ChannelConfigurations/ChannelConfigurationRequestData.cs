/*
 * Request body for a channel configuration: the chosen channel, command strings, and hardware and
 * RF names. The collection and strings default to empty when missing from the JSON.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Prinerel.Plugin.Net.Tlv.Data.Channels.ChannelConfigurations
{
    public class ChannelConfigurationRequestData
    {
        [JsonProperty("channelInfo")]
        public ChannelInfo ChannelInfo { get; set; }
        
        [JsonProperty("f6Commands")]
        public IEnumerable<string> F6Commands { get; set; } = Enumerable.Empty<string>();
        
        [JsonProperty("hwName")]
        public string HwName { get; set; } = string.Empty;
        
        [JsonProperty("rfName")]
        public string RfName { get; set; } = string.Empty;
    }
}
