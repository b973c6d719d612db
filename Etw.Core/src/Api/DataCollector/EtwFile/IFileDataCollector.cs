using System;
using System.Collections.Generic;

namespace Etw.Core.Api.DataCollector.EtwFile
{
    /// <summary>
    /// Provides apis for collecting Etw traces to file.
    /// </summary>
    public interface IFileDataCollector: IDisposable
    {
        /// <summary>
        /// Start etw trace session.
        /// </summary>
        void StartCollecting();

        /// <summary>
        /// Stop etw trace session.
        /// </summary>
        /// <returns>The collected etl file path.</returns>
        IEnumerable<string> StopCollecting();
    }
}
