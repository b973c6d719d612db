using System;
using Etw.Core.Api.DataCollector.RealTime.Consumer;

namespace Etw.Core.Api.DataCollector.RealTime
{
    /// <summary>
    /// Provides apis for collecting real time etw traces.
    /// </summary>
    public interface IRealTimeDataCollector: IDisposable
    {
        /// <summary>
        /// Start etw trace session.
        /// </summary>
        /// <param name="realTimeDataConsumer">Communicate with the <see cref="IRealTimeDataCollector"/> that collect real time etw trace session data.</param>
        void StartCollecting(IRealTimeDataConsumer realTimeDataConsumer);

        /// <summary>
        /// Stop etw trace session.
        /// </summary>
        void StopCollecting();
    }
}
