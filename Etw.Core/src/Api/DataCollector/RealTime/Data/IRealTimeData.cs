using System;

namespace Etw.Core.Api.DataCollector.RealTime.Data
{
    /// <summary>
    /// Provides the data of one real time etw event.
    /// </summary>
    public interface IRealTimeData
    {
        /// <summary>
        /// Gets the event identifier.
        /// </summary>
        int EventId { get; }

        /// <summary>
        /// Gets the event version.
        /// </summary>
        int EventVersion { get; }

        /// <summary>
        /// Gets the guid of the provider that wrote the event.
        /// </summary>
        Guid ProviderGuid { get; }

        /// <summary>
        /// Gets the event system time.
        /// </summary>
        DateTime SystemTime { get; }

        /// <summary>
        /// Gets the event payload, without its length header when it has one.
        /// </summary>
        byte[] Data { get; }
    }
}
