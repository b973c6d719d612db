using Evdaren.Data.Formatter.File.Dump;
using Evdaren.Data.Formatter.File.Text;
using Evdaren.Data.Software;

namespace Evdaren.Data.Formatter.Factory
{
    /// <summary>
    /// Provides file creation for Evdaren data.
    /// </summary>
    public interface IEvdarenDataFormatterFactory
    {
        /// <summary>
        /// Create a new text file formatter for Evdaren data.
        /// </summary>
        IEvdarenDataToTextFileFormatter CreateDataToFileFormatter(IEvdarenDumpSwInfo dumpSwInfo);

        /// <summary>
        /// Create a dump file formatter for Evdaren data.
        /// </summary>
        IEvdarenDataToDumpFileFormatter CreateDataToDumpFileFormatter();

        /// <summary>
        /// Create a dump file formatter for test context data
        /// </summary>
        IEvdarenTestContextToDumpFileFormatter CreateTestContextToDumpFileFormatter();
    }
}
