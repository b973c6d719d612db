/*
 * JSON shapes for channel selection: a channel with its group, a group with its channel limit, a
 * named multi-source channel list, and a preset bundling channels with commands and hardware
 * names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Newtonsoft.Json;

namespace Prinerel.Plugin.Net.Tlv.Data.Channels
{
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
    public class ChannelInfo
    {
        [JsonProperty("value")]
        public uint Value { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;
        
        [JsonProperty("groupName")]
        public string GroupName { get; set; } = string.Empty;

    }

    public class GroupInfo
    {
        [JsonProperty("maxChannels")]
        public uint MaxChannels { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;
    }

    /// <summary>
    /// Has no JsonProperty attributes, so Newtonsoft uses the C# property names as they stand.
    /// </summary>
    public class MultiSourceData
    {
        public int ChannelCount { get; set; }
        
        public IEnumerable<Tuple<string, int>> Channels { get; set; }

        public string Name { get; set; } = string.Empty;
    }

    /// <summary>
    /// Its collections default to empty sequences, so a preset missing from the JSON enumerates as
    /// empty and not as null.
    /// </summary>
    internal class PresetChannelData
    {
        [JsonProperty("presetName")]
        public string PresetName { get; set; } = string.Empty;
        
        [JsonProperty("channelInfos")]
        public IEnumerable<ChannelInfo> ChannelInfos { get; set; } = Enumerable.Empty<ChannelInfo>();

        [JsonProperty("f6Commands")]
        public IEnumerable<string> F6Commands { get; set; } = Enumerable.Empty<string>();

        [JsonProperty("hwName")]
        public string HwName { get; set; } = string.Empty;

        [JsonProperty("rfName")]
        public string RfName { get; set; } = string.Empty;
    }
}
