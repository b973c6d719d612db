/*
 * Converts raw TLV bytes, read with the supplied parser, into EvdarenDbData entries keyed by
 * string.
 */
using System.Collections.Generic;
using Evdaren.Data.Tlv.Parser;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb;

namespace Prinerel.Plugin.Net.Tlv.EvdarenDb.TlvToDbConverter
{
    internal interface IDebugTlvInfoDataToEvdarenDataBaseConverter
    {
        IDictionary<string, EvdarenDbData> ConvertTlvDataToEvdarenDb(ITlvDataParser tlvDataParser, IEnumerable<byte> tlvData);
    }
}
