/*
 * JSON shape of one named channel configuration, with a type string and a data payload typed by
 * the IChannelConfigurationData interface.
 */
using Newtonsoft.Json;
using Prinerel.EvdarenHostCommands.Data.Field;

namespace Prinerel.Plugin.Net.Tlv.Data.Channels.ChannelConfigurations
{
    public class ChannelConfiguration
    {
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;
        
        [JsonProperty("type")]
        public string Type { get; set; } = string.Empty;
        
        /// <summary>
        /// Either DefaultChannelConfigurationData or SignalAnalyzerConfigurationData can fill this,
        /// since both implement the interface.
        /// </summary>
        [JsonProperty("data")]
        public IChannelConfigurationData Data { get; set; }
    }
}
