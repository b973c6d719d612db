/*
 * Public real-time collector that can be started once. StartCollecting wraps the caller's consumer
 * in a proxy, builds a queue around it, and creates and starts a collector proxy that feeds that
 * queue. Start, stop and dispose all lock on this instance, so they never run concurrently.
 */
using Etw.Core.Api.DataCollector.Generic.Configuration;
using Etw.Core.Api.DataCollector.RealTime;
using Etw.Core.Api.DataCollector.RealTime.Consumer;
using Etw.Core.Api.DataCollector.RealTime.Data;
using Etw.Core.DataCollector.EtwApiImp.RealTime.Proxy.Collector;
using Etw.Core.DataCollector.EtwApiImp.RealTime.Proxy.Consumer;
using Etw.Core.MessageQueue.Imp;
using System;

namespace Etw.Core.DataCollector.EtwApiImp.RealTime
{
    internal class RealTimeDataCollector : IRealTimeDataCollector
    {
        private readonly RealTimeDataConfiguration m_RealTimeDataConfiguration;

        private IRealTimeDataCollectorProxy m_RealTimeDataCollectorProxy;

        internal RealTimeDataCollector(RealTimeDataConfiguration realTimeDataConfiguration)
        {
            m_RealTimeDataConfiguration = realTimeDataConfiguration;
        }

        public void Dispose()
        {
            // Calls only the proxy's Dispose, not StopCollecting. It does nothing if collecting
            // never started.
            lock (this)
                m_RealTimeDataCollectorProxy?.Dispose();
        }

        public void StartCollecting(IRealTimeDataConsumer realTimeDataConsumer)
        {
            lock (this)
            {
                if (realTimeDataConsumer == null)
                    throw new ArgumentNullException(nameof(realTimeDataConsumer) + " can not be null.");

                // The proxy field is never reset, so a second call throws even after
                // StopCollecting.
                if (m_RealTimeDataCollectorProxy != null)
                    throw new Exception($"{nameof(StartCollecting)} can only be called once.");

                // The queue starts its consumer thread inside its constructor, so it is already
                // polling before the first event is published.
                MessageQueueGeneric<RealTimeData> messageQueue = new MessageQueueGeneric<RealTimeData>(dataConsumer: new RealTimeDataConsumerProxy(realTimeDataConsumer), messageQueueConfiguration: m_RealTimeDataConfiguration.QueueConfiguration);

                m_RealTimeDataCollectorProxy = new RealTimeDataCollectorProxy(realTimeDataConfiguration: m_RealTimeDataConfiguration, messageQueue: messageQueue);

                m_RealTimeDataCollectorProxy.StartCollecting();
            }
        }

        public void StopCollecting()
        {
            lock (this)
                m_RealTimeDataCollectorProxy?.StopCollecting();
        }
    }
}
