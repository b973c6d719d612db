/*
 * Writes a database as raw TLV bytes. After checking both arguments, it forces a ".bin" extension,
 * converts the data with ToTlvData, refuses an empty result, writes the bytes and returns the path
 * it actually used.
 */
using System;
using System.IO;
using System.Linq;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Extensions;

namespace Prinerel.Plugin.Net.Tlv.EvdarenDb.Formatter.Bin
{
    internal class EvdarenDbBinFormatter : IEvdarenDbFormatter
    {
        public string FormatEvdarenDbToFile(string filePath, EvdarenDbData evdarenDbData)
        {
            if(String.IsNullOrEmpty(filePath))
                throw new ArgumentException("filePath is null or empty.");
            if(evdarenDbData == null)
                throw new ArgumentNullException("evdarenDbData is null.");

            // The comparison is exact, so "out.yaml", "out" and "out.BIN" all become "out.bin";
            // callers must use the returned path.
            if (Path.GetExtension(filePath) != ".bin")
                filePath = Path.ChangeExtension(filePath, ".bin");

            var tlvInfo = evdarenDbData.ToTlvData().ToArray();
            if(!tlvInfo.Any())
                throw new InvalidDataException("evdarenDbData has no valid tlv info.");

            File.WriteAllBytes(filePath, tlvInfo);

            return filePath;
        }
    }
}
