namespace Etw.Core.Api.DataCollector.Generic.Configuration
{
    /// <summary>
    /// Holds configuration for message queue.
    /// </summary>
    public class MessageQueueConfiguration
    {
        /// <summary>
        /// Gets or sets if flush all events on dispose.
        /// </summary>
        public bool FlushAllEventsOnDispose
        {
            // Defaults to true, so queued events are delivered on dispose unless this is turned
            // off.
            get;
            set;
        } = true;
    }
}
