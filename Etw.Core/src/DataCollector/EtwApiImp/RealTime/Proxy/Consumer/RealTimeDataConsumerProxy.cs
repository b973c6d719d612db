/*
 * Adapts an IRealTimeDataConsumer to the message queue's consumer interface. Each item dequeued by
 * the queue is forwarded unchanged to the wrapped consumer.
 */
using Etw.Core.Api.DataCollector.RealTime.Consumer;
using Etw.Core.Api.DataCollector.RealTime.Data;
using Etw.Core.MessageQueue.API;

namespace Etw.Core.DataCollector.EtwApiImp.RealTime.Proxy.Consumer
{
    internal class RealTimeDataConsumerProxy : IRealTimeDataConsumerProxy, IMessageQueueDataConsumer<RealTimeData>
    {
        private readonly IRealTimeDataConsumer m_LiveDataConsumer;

        internal RealTimeDataConsumerProxy(IRealTimeDataConsumer liveDataConsumer)
        {
            // There is no null check here, because RealTimeDataCollector rejects a null consumer
            // before constructing this proxy.
            m_LiveDataConsumer = liveDataConsumer;
        }

        public void ConsumeData(RealTimeData item)
        {
            m_LiveDataConsumer.ConsumeData(item);
        }
    }
}
