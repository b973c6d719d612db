using System.Collections.Generic;
using Microsoft.Diagnostics.Tracing.Session;

namespace Etw.Core.Api.DataCollector.EtlFile
{
    /// <summary>
    /// Provides configuration for etl file data collection.
    /// </summary>
    public class EtlFileData
    {
        /// <summary>
        /// Gets or sets the file manifest path.
        /// </summary>
        public string ManifestFilePath { get; set; }

        /// <summary>
        /// Gets which filters the <see cref="Microsoft.Diagnostics.Tracing"/> uses.
        /// </summary>
        public IList<string> Filters { get; } = new List<string>();
    }
}
