using System;
using System.Buffers.Binary;
using System.Linq;

namespace Prinerel.Data.WiFi.Sar
{
    /// <summary>
    /// One chain's SAR table: a little-endian uint per band, in the order of BandNames.
    /// </summary>
    public class ChainBandsData
    {
        internal static readonly string[] BandNames = { "2.4GHz", "5.2GHz", "5.3GHz", "5.5GHz", "5.8GHz" };

        internal const int Size = 5 * sizeof(uint);

        internal ChainBandsData(byte[] data, int offset)
        {
            Values = BandNames.Select((_, index) => BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(offset + index * sizeof(uint)))).ToArray();
        }

        internal uint[] Values { get; }
    }
}
