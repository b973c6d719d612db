/*
 * Configuration payload made of a command string and its field list; neither has a default, so
 * both stay null when absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Prinerel.EvdarenHostCommands.Data.Field;

namespace Prinerel.Plugin.Net.Tlv.Data.Channels.ChannelConfigurations
{
    public class DefaultChannelConfigurationData : IChannelConfigurationData
    {
        [JsonProperty("fields")]
        public IEnumerable<CmdField> Fields { get; set; }
        
        [JsonProperty("command")]
        public string Command { get; set; }
    }
}
