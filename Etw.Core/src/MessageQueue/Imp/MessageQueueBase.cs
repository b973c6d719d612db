/*
 * Holds the cancellation source and start signal shared by message-queue implementations. Dispose
 * requests cancellation, and subclasses supply the consumer loop.
 */
using System;
using System.Threading;

namespace Etw.Core.MessageQueue.Imp
{
    internal abstract class MessageQueueBase : IDisposable
    {
        /// <summary>
        /// Sleep length used by the consumer loop when the queue is empty.
        /// </summary>
        internal const double DelayTimeOutMilliseconds = 10;

        protected static readonly TimeSpan DelayTimeOut;

        /// <summary>
        /// Set by the consumer task once it runs, so the starter can wait until the loop has begun.
        /// </summary>
        protected readonly ManualResetEventSlim StartManualResetEventSlim;

        protected readonly CancellationTokenSource CancellationTokenSource;

        static MessageQueueBase()
        {
            DelayTimeOut = TimeSpan.FromMilliseconds(DelayTimeOutMilliseconds);
        }

        protected MessageQueueBase()
        {
            StartManualResetEventSlim = new ManualResetEventSlim();
            CancellationTokenSource = new CancellationTokenSource();
        }

        public virtual void Dispose()
        {
            // Only signals cancellation. Neither the token source nor the reset event is disposed
            // here.
            CancellationTokenSource.Cancel();
        }

        protected abstract void StartConsumerThread();
    }
}
