/*
 * Splits a TLV byte stream into one database per preset, keyed by the preset's config name. Each
 * dbg-info struct with nonzero upper 16 domain bits opens a preset bucket. Every other debug
 * struct joins each bucket whose preset bits its own domain contains, or every bucket when its
 * domain is zero. The structs in each bucket then get their domains reset and are turned into
 * EvdarenDbData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerel.Plugin.Net.Tlv.Extensions;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb;
using Evdaren.Data.Tlv.Parser;
using Evdaren.Data.Tlv.Types;
using Evdaren.Data.Tlv.Types.Extensions;

namespace Prinerel.Plugin.Net.Tlv.EvdarenDb.TlvToDbConverter
{
    internal class DebugTlvInfoDataToEvdarenDataBaseConverter : IDebugTlvInfoDataToEvdarenDataBaseConverter
    {
        /// <summary>
        /// 0xFFFF0000 read as an int (-65536) keeps only the upper 16 bits of a domain.
        /// </summary>
        private static readonly int InternalPresetMask = unchecked((int) 0xFFFF0000);
        private static readonly uint AlwaysOnDebugDomain = unchecked(0x00000000);

        public IDictionary<string, EvdarenDbData> ConvertTlvDataToEvdarenDb(ITlvDataParser tlvDataParser, IEnumerable<byte> tlvData)
        {
            if (tlvData == null)
                throw new ArgumentNullException(nameof(tlvData));

            var convertedTlvData = tlvData.ToList();
            // An empty stream throws, while a stream that parses to no structs returns an empty
            // dictionary.
            if (!convertedTlvData.Any())
                throw new ArgumentOutOfRangeException(nameof(tlvData));

            var retData = new Dictionary<string, EvdarenDbData>();

            var tlvStructs = tlvDataParser.GetAllTlvStructs(convertedTlvData);
            if (!tlvStructs.Any())
                return retData;

            var debugStructs = tlvStructs.Where(@struct => @struct is IFwTlvTypeDebugStruct).Cast<IFwTlvTypeDebugStruct>().ToList();
            var presetDataMap = new Dictionary<int, Tuple<string, List<IFwTlvTypeDebugStruct>>>();

            var dbgInfoStructs = debugStructs.Where(@struct => @struct is FwTlvTypeDbgInfo).Cast<FwTlvTypeDbgInfo>();
            foreach (var dbgInfoStruct in dbgInfoStructs)
            {
                var presetMask = (int)dbgInfoStruct.DbgHeader.Domain & InternalPresetMask;
                // A struct with no preset bits opens no bucket, and a later struct with the same
                // preset bits replaces the earlier bucket.
                if (presetMask == 0)
                    continue;

                presetDataMap[presetMask] =
                    new Tuple<string, List<IFwTlvTypeDebugStruct>>(dbgInfoStruct.DebugConfigName, new List<IFwTlvTypeDebugStruct>{dbgInfoStruct});
            }

            var remainingDebugStructs = debugStructs.Where(@struct => !(@struct is FwTlvTypeDbgInfo));
            var keysList = new List<int>();
            foreach (var remainingDebugStruct in remainingDebugStructs)
            {
                if (remainingDebugStruct.DbgHeader.Domain == AlwaysOnDebugDomain)
                {
                    keysList.AddRange(presetDataMap.Keys);
                }
                else
                {
                    var presetId = (int) remainingDebugStruct.DbgHeader.Domain & InternalPresetMask;
                    // A key matches when all of its bits are set in presetId. Example: with keys
                    // 0x00010000 and 0x00030000, domain 0x00010002 gives presetId 0x00010000 and
                    // matches only the first key, while domain 0x00000004 matches neither.
                    keysList.AddRange(presetDataMap.Keys.Where(key => (presetId & key) == key));
                }

                // Several buckets can hold the same struct object; keysList is cleared so that the
                // matches for each struct start fresh.
                keysList.ForEach(key => presetDataMap[key].Item2.Add(remainingDebugStruct));
                keysList.Clear();
            }

            presetDataMap.Values.ToList().ForEach(tuple =>
            {
                // Runs only after all bucketing, so the matching above sees each struct's domain
                // as parsed; presets that share a config name overwrite each other in retData.
                tuple.Item2.ForEach(debugStruct => debugStruct.ResetDomainToDefault());
                retData[tuple.Item1] = tuple.Item2.ToEvdarenDbData();
            });

            return retData;
        }
    }
}
