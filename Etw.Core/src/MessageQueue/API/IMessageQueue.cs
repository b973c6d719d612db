using System;

namespace Etw.Core.MessageQueue.API
{
    /// <summary>
    /// Provides generic api for message queue.
    /// </summary>
    /// <typeparam name="TItem">Queue element type.</typeparam>
    public interface IMessageQueue<in TItem>: IDisposable where TItem: IEquatable<TItem>
    {
        /// <summary>
        /// Publishes item for calculating.
        /// </summary>
        /// <param name="item">Item for calculating.</param>
        void PublishItem(TItem item);
    }
}
