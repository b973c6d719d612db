/*
 * Unbounded producer/consumer queue. Producers call PublishItem to enqueue, and a background task
 * started by the constructor dequeues items one at a time and hands each to the consumer. When the
 * queue is empty, the task sleeps 10 ms. Dispose requests cancellation, which the loop checks
 * between items. It then drains the remaining items on the calling thread, but only when a
 * configuration with FlushAllEventsOnDispose is present. Exceptions from the consumer are
 * swallowed per item, so one failing item does not stop delivery.
 */
using Etw.Core.Api.DataCollector.Generic.Configuration;
using Etw.Core.MessageQueue.API;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Etw.Core.MessageQueue.Imp
{
    internal sealed class MessageQueueGeneric<TItem> : MessageQueueBase, IMessageQueue<TItem>
        where TItem : IEquatable<TItem>
    {
        private readonly ConcurrentQueue<TItem> m_ConcurrentQueue;

        private readonly IMessageQueueDataConsumer<TItem> m_DataConsumer;

        private readonly MessageQueueConfiguration m_MessageQueueConfiguration;

        /// <summary>
        /// The configuration is optional. With null, items still queued at dispose are discarded.
        /// </summary>
        internal MessageQueueGeneric(IMessageQueueDataConsumer<TItem> dataConsumer, MessageQueueConfiguration messageQueueConfiguration = null)
        {
            m_DataConsumer = dataConsumer;
            m_MessageQueueConfiguration = messageQueueConfiguration;
            m_ConcurrentQueue = new ConcurrentQueue<TItem>();

            StartConsumerThread();
        }

        public void PublishItem(TItem item)
        {
            m_ConcurrentQueue.Enqueue(item);
        }

        public override void Dispose()
        {
            base.Dispose();

            // The drain runs after cancellation is requested. The background loop may still be
            // finishing an item, but ConcurrentQueue hands each item to only one dequeuer.
            EmptyQueue();
        }

        private void EmptyQueue()
        {
            if (m_MessageQueueConfiguration == null)
                return;

            if (!m_MessageQueueConfiguration.FlushAllEventsOnDispose)
                return;

            // Loops until the queue reports empty, so items enqueued during the drain are
            // delivered too.
            while (!m_ConcurrentQueue.IsEmpty)
                PublishItem();
        }

        /// <summary>
        /// As async void, this runs synchronously until the first await. The constructor therefore
        /// returns once the task has signalled that it started, and any task exception is swallowed
        /// below.
        /// </summary>
        protected override async void StartConsumerThread()
        {
            Task cancellablePublishingTask = Task.Run(() =>
            {
                StartManualResetEventSlim.Set();

                while (true)
                {
                    // Cancellation is checked only between items, so a ConsumeData call already in
                    // progress completes.
                    if (CancellationTokenSource.IsCancellationRequested)
                        return;
                    
                    PublishItem();
                }
            }, CancellationTokenSource.Token);

            StartManualResetEventSlim.Wait();

            try
            {
                await cancellablePublishingTask.ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception)
            {
                // CA1031(DoNotCatchGeneralExceptionTypes) rule disabled due to this code is not called from outside. We can NOT control exceptions thrown by TPL User.
            }
        }

        /// <summary>
        /// Handles at most one item per call. An empty queue costs one 10 ms blocking delay instead
        /// of a busy spin.
        /// </summary>
        private void PublishItem()
        {
            if (TryDequeueItem(out TItem item))
            {
                try
                {
                    m_DataConsumer.ConsumeData(item);
                }

                #pragma warning disable CA1031 // We cant throw exceptions here need to kill all messages
                catch (Exception)
                {
                    // CA1031(DoNotCatchGeneralExceptionTypes) rule disabled due to this code is not called from outside. We can NOT control exceptions thrown by external code.
                }
            }
            else
            {
                Task.Delay(DelayTimeOut).Wait();
            }
        }

        private bool TryDequeueItem(out TItem item)
        {
            return m_ConcurrentQueue.TryDequeue(out item);
        }
    }
}
