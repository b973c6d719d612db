using System;
using System.IO;

namespace Etw.Core.Api.DataCollector.Generic.Configuration
{
    /// <summary>
    /// Holds configuration for etw file data collector.
    /// </summary>
    public class FileDataConfiguration : GenericDataConfiguration
    {
        /// <summary>
        /// Gets or sets the max size of the file in mega bytes.
        /// </summary>
        public int FileMaxSizeMegaBytes
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the file path to create in.
        /// </summary>
        public string FilePath
        {
            // The default is a new folder named by a GUID under the temp path, holding a
            // GUID-named .etl file, so each instance gets its own file.
            get;
            set;
        } = Path.Combine(Path.GetTempPath(), Path.Combine(Guid.NewGuid().ToString()), $"{Guid.NewGuid()}.etl");
    }
}
