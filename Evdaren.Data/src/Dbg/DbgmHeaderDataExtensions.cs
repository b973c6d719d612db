using System.Text;

namespace Evdaren.Data.Dbg
{
    /// <summary>
    /// Extension methods for <see cref="DbgmHeaderData"/>.
    /// </summary>
    public static class DbgmHeaderDataExtensions
    {
        /// <summary>
        /// Format the dbgm header as evdaren needs it.
        /// </summary>
        public static string ToStringEvdarenFormat(this DbgmHeaderData dbgmHeader)
        {
            // Each value is printed as eight uppercase hex digits with a 0x prefix, e.g. a write
            // pointer of 0x1A00 becomes WritePointer=0x00001A00.
            var builder = new StringBuilder();
            builder.AppendLine(string.Format("WritePointer=0x{0:X8}", dbgmHeader.DbgWritePointer));
            builder.AppendLine(string.Format("WrapCount=0x{0:X8}", dbgmHeader.DbgWrapsCount));
            // The empty line separates the pointer and wrap count from the base address in the
            // output.
            builder.AppendLine();
            builder.AppendLine(string.Format("BaseAddress=0x{0:X8}", dbgmHeader.DbgBasePointer));

            return builder.ToString();
        }
    }
}
