namespace Etw.Core.MessageQueue.API
{
    /// <summary>
    /// Provides apis for message queue consumers.
    /// </summary>
    /// <typeparam name="TItem">Queue element type.</typeparam>
    public interface IMessageQueueDataConsumer<in TItem>
    {
        /// <summary>
        /// Consume published items.
        /// </summary>
        /// <param name="item">Consumed item.</param>
        void ConsumeData(TItem item);
    }
}
