/*
 * Decodes a TLV value of three unsigned 32-bit fields: Section, Address and Length at offsets 0, 4
 * and 8. Each one is read only if its four bytes lie inside the value, so a shorter value leaves
 * the tail at 0. A 10-byte value, for instance, sets Section and Address and leaves Length at 0.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeMemorySection), FwTlvStructName("FW_TLV_MEMORY_SECTION_S")]
    public class FwTlvTypeMemorySection : FwTlvTypeBase
    {
        internal FwTlvTypeMemorySection(byte[] byteArray)
        {
            var offset = 0;

            if (byteArray.Length >= offset + 4)
            {
                this.Section = BitConverter.ToUInt32(byteArray, offset);
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.Address = BitConverter.ToUInt32(byteArray, offset);
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.Length = BitConverter.ToUInt32(byteArray, offset);
            }
        }

        public uint Section { get; }
        public uint Address { get; }
        public uint Length { get; }
    }
}
