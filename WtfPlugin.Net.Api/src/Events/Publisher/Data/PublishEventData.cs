/*
 * Pairs a payload with the name of the channel that IPublisher sends it on.
 */
namespace WtfPlugin.Net.Api.Service.Events.Publisher.Data
{

    public class PublishEventData<TEventDataType>
    {

        public string EventChannelName { get; set; }

        public TEventDataType Data { get; set; }

    }

}
