/*
 * Streams ETW events from a live trace session into a message queue. Each event is dropped only
 * when it comes from a manifest-based provider whose configuration lists its event ID as ignored.
 * StartCollecting calls the base Start and then subscribes the handler to EtwTraceEventSource,
 * which must already be set by then. It then arms a one-shot timer that flushes the session and
 * rearms itself. StopCollecting takes the same lock as the timer callback, disposes and nulls the
 * timer, stops the base collector and then disposes the queue.
 */
using Etw.Core.Api.DataCollector.Generic.Configuration;
using Etw.Core.Api.DataCollector.RealTime.Data;
using Etw.Core.DataCollector.EtwApiImp.Base;
using Etw.Core.MessageQueue.API;
using Microsoft.Diagnostics.Tracing;
using Microsoft.Diagnostics.Tracing.Session;
using System.Linq;
using Timer = System.Timers.Timer;

namespace Etw.Core.DataCollector.EtwApiImp.RealTime.Proxy.Collector
{
    internal class RealTimeDataCollectorProxy : DataCollectorBase, IRealTimeDataCollectorProxy
    {
        private readonly IMessageQueue<RealTimeData> m_MessageQueue;

        /// <summary>
        /// Not readonly because StopCollecting sets it to null, and the Elapsed handler reads that
        /// null as the signal to stop rearming.
        /// </summary>
        private Timer m_BufferFlushTimer;

        /// <summary>
        /// Guards m_BufferFlushTimer between StartCollecting, StopCollecting and the Elapsed
        /// callback, which runs on a thread-pool thread.
        /// </summary>
        private readonly object m_MonitorSyncObject;
        
        internal RealTimeDataCollectorProxy(RealTimeDataConfiguration realTimeDataConfiguration, IMessageQueue<RealTimeData> messageQueue) : base(realTimeDataConfiguration)
        {
            ValidateDataAndThrowIfError(messageQueue);

            m_MonitorSyncObject = new object();

            m_MessageQueue = messageQueue;

            // With AutoReset false the timer fires once per Start, and the handler restarts it
            // after Flush returns, so flushes never overlap. For example, a BufferFlushTime of 1.5
            // s gives Interval 1500, which means one flush about every 1.5 s plus the time the
            // flush takes.
            m_BufferFlushTimer = new Timer
            {
                Interval = GenericDataConfiguration.SessionConfiguration.BufferFlushTime.TotalMilliseconds,
                AutoReset = false,
                Enabled = false
            };
            
            m_BufferFlushTimer.Elapsed += BufferFlushTimerOnElapsed;
        }

        public void StartCollecting()
        {
            Start();

            SetEtwTraceEventSourceAndBindToEvents();

            lock (m_MonitorSyncObject)
            {
                m_BufferFlushTimer.Start();
            }
        }

        public void StopCollecting()
        {
            lock (m_MonitorSyncObject)
            {
                // The using statement captures the timer before the field is nulled, so that
                // instance is still disposed at the end of the block.
                using (m_BufferFlushTimer)
                {
                    m_BufferFlushTimer.Stop();

                    m_BufferFlushTimer = null;
                }
            }

            // The base collector is stopped only after the timer is gone, so no Flush call can
            // reach the session while it is stopping.
            Stop();

            // Disposes the queue after the session stops, so no event reaches it disposed;
            // remaining items are drained only if the configuration requests it.
            using (m_MessageQueue)
            {
            }
        }

        protected override void CreateTraceEventSession()
        {
            TraceEventSession = new TraceEventSession(GenericDataConfiguration.SessionConfiguration.SessionName, TraceEventSessionOptions.Create)
            {
                // Sampling profiler
                CpuSampleIntervalMSec = 0.125f, // 8,000 Hz

                #region Buffers configuration

                // Circular means when is the buffer full will overwrite the last part
                CircularBufferMB = GenericDataConfiguration.SessionConfiguration.CircularBufferMB,

                BufferQuantumKB = (int)(GenericDataConfiguration.SessionConfiguration.FlushBufferMB * SessionConfiguration.MegaBytes),

                // Buffer in RAM until be sent to disk
                BufferSizeMB = GenericDataConfiguration.SessionConfiguration.SessionBufferMB,

                // Failure detection for Manifest Events
                EnableProviderTimeoutMSec = 0
                #endregion
            };

            // The source reads the live session by its name rather than from a file, so it sees
            // the events of the session created just above.
            EtwTraceEventSource = new ETWTraceEventSource(GenericDataConfiguration.SessionConfiguration.SessionName, TraceEventSourceType.Session);
        }

        /// <summary>
        /// Removes the same handler added in SetEtwTraceEventSourceAndBindToEvents. The null checks
        /// cover a collector disposed before its source or parser was set.
        /// </summary>
        protected override void OnDisposing()
        {
            if (EtwTraceEventSource != null)
                EtwTraceEventSource.AllEvents -= EtwTraceEventSourceOnAllEvents;

            if (DynamicTraceEventParser != null)
                DynamicTraceEventParser.All -= EtwTraceEventSourceOnAllEvents;
        }

        protected override bool ProcessData()
        {
            // Process blocks and dispatches events to the subscribed handlers until the source
            // stops, and its result is passed back to the base class.
            return EtwTraceEventSource.Process();
        }

        private void SetEtwTraceEventSourceAndBindToEvents()
        {
            EtwTraceEventSource.AllEvents += EtwTraceEventSourceOnAllEvents;

            // Events decoded by the dynamic parser go to the same handler, so both paths end in
            // one filter and one queue.
            if (DynamicTraceEventParser != null)
                DynamicTraceEventParser.All += EtwTraceEventSourceOnAllEvents;
        }

        private void EtwTraceEventSourceOnAllEvents(TraceEvent traceEvent)
        {
            // Filtering applies to manifest-based providers only. A null configuration or a null
            // ignore list means the event is published.
            if (IsManifestBasedConfig(traceEvent.ProviderGuid))
            {
                ProviderConfiguration providerConfiguration = GetProviderConfigurationFromProviderId(traceEvent.ProviderGuid);
                if (providerConfiguration?.EventsToIgnore?.Contains((int)traceEvent.ID) ?? false)
                    return;
            }

            // Each event is wrapped in a new RealTimeData and enqueued. Delivery to the consumer
            // happens on the queue's own thread, not on this one.
            m_MessageQueue.PublishItem(new RealTimeData(traceEvent));
        }

        private static void ValidateDataAndThrowIfError(IMessageQueue<RealTimeData> messageQueue)
        {
            // Throws ArgumentException, not ArgumentNullException, for a null queue.
            if(messageQueue == null)
                throw new System.ArgumentException(nameof(messageQueue) + " can not be null.");
        }

        private void BufferFlushTimerOnElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (m_MonitorSyncObject)
            {
                // A null timer means StopCollecting already ran, so the callback neither flushes
                // nor rearms.
                if (m_BufferFlushTimer == null)
                    return;

                TraceEventSession.Flush();

                // The timer is rearmed only after the flush finishes, which keeps the interval
                // between the end of one flush and the start of the next.
                m_BufferFlushTimer.Start();
            }
        }
    }
}
