using System;
using System.Buffers.Binary;

namespace Prinerel.Data.WiFi.Sar
{
    /// <summary>
    /// The SAR table set each chain of a generic sensor uses: two little-endian uints, chain A
    /// then chain B.
    /// </summary>
    public class GenericSensorChainInfo
    {
        internal const int Size = 2 * sizeof(uint);

        internal GenericSensorChainInfo(byte[] data, int offset)
        {
            ChainASetIndex = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(offset));
            ChainBSetIndex = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(offset + sizeof(uint)));
        }

        public uint ChainASetIndex { get; }

        public uint ChainBSetIndex { get; }
    }
}
