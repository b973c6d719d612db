/*
 * Reads two consecutive 32-bit words from a TLV payload, Set at offset 0 and Flags at offset 4, in
 * machine byte order. Each word is read only when all four of its bytes are present, so a 6-byte
 * payload sets Set and leaves Flags at 0.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeApiChanges)]
    [FwTlvStructName("FW_TLV_API_CHANGES_S")]
    public class FwTlvTypeApiChanges : FwTlvTypeBase
    {
        internal FwTlvTypeApiChanges(byte[] byteArray)
        {
            int localIndex = 0;
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                Set = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                Flags = BitConverter.ToUInt32(byteArray, localIndex);
        }
        public uint Set { get; }
        public uint Flags { get; }

    }
}
