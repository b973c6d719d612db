using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Text;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Tlv;

namespace Etw.Core.Api.Extensions.Data.FwData.VersionSix
{
      /// <summary>
    /// Provides extension methods for tlv data.
    /// </summary>
    public static class FwTlvDataExtensions
    {
        /// <summary>
        /// Maps a TLV source number to a display name. It is filled once, when the type is first
        /// used, and is only read afterwards.
        /// </summary>
        private static readonly IDictionary<uint, string> TlvSourcesNamesMap;
        private const string TlvSourcesNamesConfig = "TlvSourcesNamesConfig";

        /// <summary>
        /// Initializes the static members of the <see cref="FwTlvDataExtensions"/> class.
        /// </summary>
        static FwTlvDataExtensions()
        {
            TlvSourcesNamesMap = new Dictionary<uint, string>();

            // Reads appSettings from the config file of the executing assembly's own location, not
            // the host process.
            KeyValueConfigurationCollection configuration = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location).AppSettings.Settings;
            if (configuration.AllKeys.Contains(TlvSourcesNamesConfig))
            {
                // Expected format is "id:name;id:name", for example "3:Lmac;4:Umac" gives 3 to
                // "Lmac" and 4 to "Umac". A non-numeric id throws here, inside the static
                // constructor.
                string[] tlvSources = configuration[TlvSourcesNamesConfig].Value.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                
                foreach (var source in tlvSources)
                {
                    string[] tlvSourceInfo = source.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);

                    // A repeated id overwrites the earlier name, so the last one wins.
                    TlvSourcesNamesMap[uint.Parse(tlvSourceInfo[0])] = tlvSourceInfo[1];
                }
            }
        }

        /// <summary>
        /// Converts the <see cref="FwTlvData"/> to <see cref="FwTlvDataEntry"/>.
        /// </summary>
        /// <param name="tlvDatas">Tlv datas.</param>
        /// <returns>Dig Tlv data entries.</returns>
        public static IEnumerable<FwTlvDataEntry> ToTlvDataEntries(this IEnumerable<FwTlvData> tlvDatas)
        {
            List<FwTlvDataEntry> entries = new List<FwTlvDataEntry>();
            List<FwTlvData> tlvDatasList = new List<FwTlvData>();

            // Consecutive records of the same source are merged into one, so a TLV split between
            // them is parsed whole.
            foreach (var tlvData in tlvDatas)
            {
                if (tlvDatasList.Count > 0 && tlvDatasList[tlvDatasList.Count - 1].TlvSource == tlvData.TlvSource)
                    tlvDatasList[tlvDatasList.Count - 1] = MergeTlv(tlvDatasList[tlvDatasList.Count - 1], tlvData);
                else
                    tlvDatasList.Add(tlvData);
            }

            foreach (var fwTlvData in tlvDatasList)
            {
                // Falls back to the decimal source number when no name is configured.
                string GetSourceName()
                {
                    if (!TlvSourcesNamesMap.ContainsKey(fwTlvData.TlvSource))
                    {
                        return fwTlvData.TlvSource.ToString();
                    }

                    return TlvSourcesNamesMap[fwTlvData.TlvSource];
                }

                byte[] tlvsData = fwTlvData.Data.ToArray();
                int currentIndex = 0;

                // Each record is a 4-byte type, a 4-byte length in machine byte order, then length
                // value bytes. For example, a length of 2 advances the index by 10.
                while (currentIndex < tlvsData.Length)
                {
                    uint type = BitConverter.ToUInt32(tlvsData, currentIndex);

                    //Add 4 bytes because we read type.
                    currentIndex += 4;

                    uint length = BitConverter.ToUInt32(tlvsData, currentIndex);

                    //Add 4 bytes because we read size.
                    currentIndex += 4;

                    // Take stops at the end of the array, so a length that runs past the data
                    // yields a shorter Value while Length keeps the stated number.
                    byte[] value = tlvsData.Skip(currentIndex).Take((int)length).ToArray();

                    //Add value length.
                    currentIndex += (int)length;

                    entries.Add(new FwTlvDataEntry()
                    {
                        Source = fwTlvData.TlvSource,
                        SourceName = GetSourceName(),
                        Type = type,
                        Length = length,
                        Value = value,
                    });
                }
            }

            return entries;
        }

        /// <summary>
        /// Merges the given consecutive TLVs to one tlv.
        /// </summary>
        /// <param name="previous">Previous TLV data.</param>
        /// <param name="current">Current TLV data.</param>
        /// <returns>Merged Tlv data.</returns>
        internal static FwTlvData MergeTlv(FwTlvData previous, FwTlvData current)
        {
            // Records from different sources are not merged. The current one is returned
            // unchanged.
            if (previous.TlvSource != current.TlvSource)
            {
                return current;
            }

            // Rebuilds the raw layout FwTlvData is constructed from: the source, the summed size,
            // then the data of both records in order.
            List<byte> mergedData = new List<byte>();
            mergedData.AddRange(BitConverter.GetBytes(previous.TlvSource));
            mergedData.AddRange(BitConverter.GetBytes(previous.Size + current.Size));
            mergedData.AddRange(previous.Data.Concat(current.Data));

            return new FwTlvData(mergedData.ToArray());
        }
    }
}
