namespace Prinerel.Plugin.Net.Tlv.Data.Channels.ChannelConfigurations
{
    /// <summary>
    /// The data of a channel configuration: the default fields or the signal analyzer's setup.
    /// </summary>
    public interface IChannelConfigurationData
    {
    }
}
