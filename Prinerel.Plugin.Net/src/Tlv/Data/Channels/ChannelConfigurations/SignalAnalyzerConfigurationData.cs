/*
 * Configuration payload for a signal analyzer: signal groups, a group limit, a file name and extra
 * command fields.
 */
using System.Collections.Generic;
using System.Linq;
using HostCommandUiTypes.Api.SignalAnalyzer;
using Newtonsoft.Json;
using Prinerel.EvdarenHostCommands.Data.Field;

namespace Prinerel.Plugin.Net.Tlv.Data.Channels.ChannelConfigurations
{
    public class SignalAnalyzerConfigurationData : IChannelConfigurationData
    {
        [JsonProperty("signalsGroups")]
        public IEnumerable<ISignalsGroup> SignalsGroups { get; set; } = Enumerable.Empty<ISignalsGroup>();

        [JsonProperty("maxGroups")]
        public int MaxGroups { get; set; } = 0;

        [JsonProperty("fileName")]
        public string FileName { get; set; } = string.Empty;

        /// <summary>
        /// Unlike SignalsGroups, this has no default, so it stays null when the JSON leaves it out.
        /// </summary>
        [JsonProperty("extraFields")]
        public IEnumerable<CmdField> ExtraFields { get; set; }
    }

}
