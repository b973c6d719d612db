using Etw.Core.Api.Buffer;
using System;
using System.Collections.Generic;

namespace Etw.Core.Api.DataCollector.EtlFile
{
    /// <summary>
    /// Read etl file.
    /// </summary>
    public interface IEtlFileCollector
    {
        /// <summary>
        /// Get event buffer from etl file.
        /// </summary>
        /// <param name="dataFilePath">File path to etl.</param>
        /// <param name="supportedId">Supported provider guid.</param>
        /// <returns>Event buffers.</returns>
        IEnumerable<IEtwBuffer> GatherBuffer(string dataFilePath, Guid supportedId);
    }
}
