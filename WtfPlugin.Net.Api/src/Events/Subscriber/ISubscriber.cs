namespace WtfPlugin.Net.Api.Service.Events.Subscriber
{

    /// <summary>
    /// Marks the subscribing side of an actor; subscriptions are made with SubscribeChannelAttribute.
    /// </summary>
    public interface ISubscriber
    {
    }

}
