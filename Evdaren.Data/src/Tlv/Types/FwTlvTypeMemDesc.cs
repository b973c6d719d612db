/*
 * Decodes a TLV value holding two unsigned 32-bit fields, DestAddress at offset 0 and Sz at offset
 * 4. A field whose four bytes do not fit in the value stays 0, so a 4-byte value sets only
 * DestAddress.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeMemDesc), FwTlvStructName("UCODE_IMAGE_MEM_DESC_S")]

    public class FwTlvTypeMemDesc : FwTlvTypeBase
    {
        internal FwTlvTypeMemDesc(byte[] byteArray)
        {
            var offset = 0;

            if (byteArray.Length >= offset + 4)
            {
                this.DestAddress = BitConverter.ToUInt32(byteArray, offset);
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.Sz = BitConverter.ToUInt32(byteArray, offset);
            }
        }

        public uint DestAddress { get; }
        public uint Sz { get; }
    }
}
