using Etw.Core.Api.DataCollector.RealTime.Data;

namespace Etw.Core.Api.DataCollector.RealTime.Consumer
{
    /// <summary>
    /// Provides api for real time etw trace consumer.
    /// </summary>
    public interface IRealTimeDataConsumer
    {
        /// <summary>
        /// Consumes collected data.
        /// </summary>
        /// <param name="data">Collected data.<see cref="IRealTimeData"/>.</param>
        void ConsumeData(IRealTimeData data);
    }
}
