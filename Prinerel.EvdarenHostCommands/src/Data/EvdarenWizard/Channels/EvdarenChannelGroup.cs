/*
 * Maps a channel group and its channels from the wizard JSON, keyed by channel name, and exposes
 * each channel through its interface.
 */
using System.Collections.Generic;
using System.Linq;
using HostCommandUiTypes.Api.EvdarenWizard.Channels;
using Newtonsoft.Json;

namespace Prinerel.EvdarenHostCommands.Data.EvdarenWizard.Channels
{
    /// <summary>
    /// A group of channels: an F6 command whose first dropdown (of enum MultiSourceEnumName) reads
    /// MultiSourceName selects the channels its dropdowns of enum SourceName name.
    /// </summary>
    public class EvdarenChannelGroup
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("maxChannels")]
        public uint MaxChannels { get; set; }

        [JsonProperty("multiSourceEnumName")]
        public string MultiSourceEnumName { get; set; }

        [JsonProperty("multiSourceName")]
        public string MultiSourceName { get; set; }

        [JsonProperty("sourceName")]
        public string SourceName { get; set; }

        /// <summary>
        /// The channels by name.
        /// </summary>
        [JsonProperty("channels")]
        public Dictionary<string, EvdarenChannel> ChannelsImp { get; set; } = new Dictionary<string, EvdarenChannel>();

        /// <summary>
        /// Builds a new dictionary on each access, so adding or removing entries in it does not
        /// change ChannelsImp.
        /// </summary>
        [JsonIgnore]
        public IDictionary<string, IEvdarenChannel> Channels => ChannelsImp.ToDictionary(channel => channel.Key, channel => (IEvdarenChannel)channel.Value);
    }

    public class EvdarenChannel : IEvdarenChannel
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public uint Value { get; set; }

        [JsonProperty("isHidden")]
        public bool IsHidden { get; set; }

        /// <summary>
        /// Empty when the JSON has no hwDeps, which offers the channel for all hardware.
        /// </summary>
        [JsonProperty("hwDeps")]
        public IEnumerable<string> HwDeps { get; set; } = Enumerable.Empty<string>();

        [JsonProperty("typeEnum")]
        public string TypeEnum { get; set; }

        /// <summary>
        /// Has no default, so it stays null when the JSON leaves it out.
        /// </summary>
        [JsonProperty("commandTypes")]
        public IEnumerable<string> CommandTypes { get; set; }

        [JsonProperty("screenType")]
        public string ScreenType { get; set; }

        [JsonProperty("screenData")]
        public IDictionary<string, string> ScreenData { get; set; }
    }
}
