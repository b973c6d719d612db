namespace Etw.Core.Api.DataCollector.Generic.Configuration
{
    /// <summary>
    /// Holds configuration for real time data collector.
    /// </summary>
    public class RealTimeDataConfiguration : GenericDataConfiguration
    {
        /// <summary>
        /// Gets message queue configuration.
        /// </summary>
        public MessageQueueConfiguration QueueConfiguration { get; } = new MessageQueueConfiguration();
    }
}
