using System;

namespace Etw.Core.DataCollector.EtwApiImp.RealTime.Proxy.Collector
{
    /// <summary>
    /// Provides api for real time etw data collecting.
    /// </summary>
    public interface IRealTimeDataCollectorProxy: IDisposable
    {
        /// <summary>
        /// Start collecting etw session.
        /// </summary>
        void StartCollecting();

        /// <summary>
        /// Stop collecting etw session.
        /// </summary>
        void StopCollecting();
    }
}
