/*
 * Picks an IEvdarenDbFormatter based on a file extension string.
 */
using Prinerel.Plugin.Net.Tlv.EvdarenDb.Formatter;

namespace Prinerel.Plugin.Net.Tlv.EvdarenDb.Formatter.Factory
{
    internal interface IEvdarenDbFormatterFactory
    {
        IEvdarenDbFormatter GetEvdarenDbFormatter(string fileExt);
    }
}
