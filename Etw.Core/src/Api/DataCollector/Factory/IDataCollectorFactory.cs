using Etw.Core.Api.DataCollector.EtlFile;
using Etw.Core.Api.DataCollector.EtwFile;
using Etw.Core.Api.DataCollector.Generic.Configuration;
using Etw.Core.Api.DataCollector.RealTime;

namespace Etw.Core.Api.DataCollector.Factory
{
    /// <summary>
    /// Provides apis for instantiating etw data collector.
    /// </summary>
    public interface IDataCollectorFactory
    {
        /// <summary>
        /// Gets real time data collector.
        /// </summary>
        /// <param name="realTimeDataConfiguration">Provide necessary configuration.</param>
        /// <returns>Instance of <see cref="IRealTimeDataCollector"/>.</returns>
        IRealTimeDataCollector GetRealTimeDataCollector(RealTimeDataConfiguration realTimeDataConfiguration);

        /// <summary>
        /// Gets etl file data collector.
        /// </summary>
        /// <param name="fileDataConfiguration">Provide necessary configuration.</param>
        /// <returns>Instance of <see cref="IFileDataCollector"/>.</returns>
        IFileDataCollector GetEtlFileCollector(FileDataConfiguration fileDataConfiguration);

        /// <summary>
        /// Gets etl file data collector.
        /// </summary>
        /// <param name="etlFileData">Optional.<see cref="EtlFileData"/>.</param>
        /// <returns>Instance of <see cref="IEtlFileCollector"/>.</returns>
        IEtlFileCollector GetEtlFileCollector(EtlFileData etlFileData = null);
    }
}
