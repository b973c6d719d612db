/*
 * Writes EvdarenDbData to the given file path and returns a string.
 */
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb;

namespace Prinerel.Plugin.Net.Tlv.EvdarenDb.Formatter
{
	internal interface IEvdarenDbFormatter
	{
		string FormatEvdarenDbToFile(string filePath, EvdarenDbData evdarenDbData);
	}
}
