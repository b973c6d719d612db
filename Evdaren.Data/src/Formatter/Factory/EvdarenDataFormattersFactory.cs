/*
 * Creates the dump formatters behind interfaces. Callers can get the factory only through
 * CreateNew, because the constructor is private. The test-context formatter wraps a new
 * data-to-dump formatter from this same factory. It fills that formatter with regions and then
 * tells it to write.
 */
using Evdaren.Data.Formatter.File.Dump;
using Evdaren.Data.Formatter.File.Text;
using Evdaren.Data.Software;

namespace Evdaren.Data.Formatter.Factory
{
    public class EvdarenDataFormattersFactory : IEvdarenDataFormatterFactory
    {
        public static IEvdarenDataFormatterFactory CreateNew()
        {
            return new EvdarenDataFormattersFactory();
        }
        private EvdarenDataFormattersFactory() { }

        public IEvdarenDataToTextFileFormatter CreateDataToFileFormatter(IEvdarenDumpSwInfo dumpSwInfo)
        {
            return new EvdarenDataToTextFileFormatter(dumpSwInfo);
        }

        public IEvdarenDataToDumpFileFormatter CreateDataToDumpFileFormatter()
        {
            return new EvdarenDataToDumpFileFormatter();
        }

        public IEvdarenTestContextToDumpFileFormatter CreateTestContextToDumpFileFormatter()
        {
            return new EvdarenTestContextToDumpFileFormatter(CreateDataToDumpFileFormatter());
        }
    }
}
