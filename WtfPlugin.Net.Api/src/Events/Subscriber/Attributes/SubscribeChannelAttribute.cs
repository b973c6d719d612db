using System;

namespace WtfPlugin.Net.Api.Service.Events.Subscriber.Attributes
{

    /// <summary>
    /// Subscribes a one-parameter method to the events published on that channel.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SubscribeChannelAttribute : Attribute
    {

        public string ChannelName { get; }

        public SubscribeChannelAttribute(string channelName)
        {
            ChannelName = channelName;
        }

    }

}
