/*
 * Holds one parsed dump region together with a directory path, for use by file formatters.
 */
using Evdaren.Data.Formatter.File.Dump.Data;
using Evdaren.Data.Region;

namespace Evdaren.Data.Formatter.Context
{
    public class EvdarenFileFormatterContext
    {
        public string DirectoryPath { get; set; }
        public EvdarenDumpData<IFwRegionData> DumpData { get; set; }
    }
}
