using WtfPlugin.Net.Api.Service.Events.Publisher.Data;

namespace WtfPlugin.Net.Api.Service.Events.Publisher
{

    public interface IPublisher
    {

        /// <summary>
        /// Sends the data, serialized as JSON, to every subscriber of the channel.
        /// </summary>
        void PublishEvent<TEventDataType>(PublishEventData<TEventDataType> publishEventData);

    }

}
