/*
 * Formats a template string with arguments; CStyleDataFormatter implements it for C-style
 * specifiers.
 */
namespace Types.Extensions.String.DataFormatter
{
    internal interface IDataFormatter
    {
        string FormatData(string data, params object[] arguments);
    }
}
