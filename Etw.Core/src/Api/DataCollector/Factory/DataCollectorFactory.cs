/*
 * Picks a concrete collector for each kind of ETW collection. For reading ETL files, a non-empty
 * manifest path selects the dynamic collector, and anything else, including a null argument,
 * selects the static one. Recording to a file passes its configuration straight through, while the
 * real-time path checks its configuration before building the collector. Outside callers get
 * instances through CreateNew, since the constructor is internal.
 */
using System;
using System.Linq;
using Etw.Core.Api.DataCollector.EtlFile;
using Etw.Core.Api.DataCollector.EtwFile;
using Etw.Core.Api.DataCollector.Generic.Configuration;
using Etw.Core.Api.DataCollector.RealTime;
using Etw.Core.DataCollector.EtlFile.Dynamic;
using Etw.Core.DataCollector.EtlFile.Static;
using Etw.Core.DataCollector.EtwApiImp.EtwFile;
using Etw.Core.DataCollector.EtwApiImp.RealTime;

namespace Etw.Core.Api.DataCollector.Factory
{
    /// <inheritdoc/>
    public class DataCollectorFactory : IDataCollectorFactory
    {
        /// <summary>
        /// Instantiates a new instance of the <see cref="IDataCollectorFactory"/> interface.
        /// </summary>
        /// <returns>New instance of <see cref="IDataCollectorFactory"/>.</returns>
        public static IDataCollectorFactory CreateNew()
        {
            return new DataCollectorFactory();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataCollectorFactory"/> class.
        /// </summary>
        internal DataCollectorFactory()
        {
        }

        /// <inheritdoc/>
        public IEtlFileCollector GetEtlFileCollector(EtlFileData etlFileData = null)
        {
            // The null-conditional turns a null etlFileData into a null path, so calling with no
            // argument returns the static collector.
            if (!string.IsNullOrEmpty(etlFileData?.ManifestFilePath))
            {
                return new EtlDynamicFileCollector(etlFileData);
            }

            return new EtlStaticFileCollector();
        }

        /// <inheritdoc/>
        public IFileDataCollector GetEtlFileCollector(FileDataConfiguration fileDataConfiguration)
        {
            // Nothing is checked here: the configuration, null or not, goes straight to the
            // constructor.
            return new FileDataCollector(fileDataConfiguration);
        }

        /// <inheritdoc/>
        public IRealTimeDataCollector GetRealTimeDataCollector(RealTimeDataConfiguration realTimeDataConfiguration)
        {
            // The checks run in order: null configuration, then null provider list, then empty
            // provider list. An empty list therefore raises ArgumentException rather than
            // NullReferenceException.
            if (realTimeDataConfiguration == null)
            {
                throw new NullReferenceException($"{nameof(realTimeDataConfiguration)} can't be null.");
            }

            if (realTimeDataConfiguration.ProvidersConfiguration == null)
            {
                throw new NullReferenceException($"{nameof(realTimeDataConfiguration.ProvidersConfiguration)} can't be null.");
            }

            if (!realTimeDataConfiguration.ProvidersConfiguration.Any())
            {
                throw new ArgumentException($"{nameof(realTimeDataConfiguration.ProvidersConfiguration)} is empty.");
            }

            return new RealTimeDataCollector(realTimeDataConfiguration);
        }
    }
}
