/*
 * Decodes a hardware-type TLV value: two 16-bit fields at offsets 0 and 2, then two 4-byte raw
 * arrays copied from offsets 4 and 8, for 12 bytes in all. Each field is read only if the value is
 * long enough to hold all of it; otherwise a number stays 0 and an array stays null. For example,
 * a 6-byte value sets MacType and RadioId and leaves both arrays null.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeHwType), FwTlvStructName("FW_TLV_HW_TYPE_S")]
    public class FwTlvTypeHwType : FwTlvTypeBase
    {
        internal FwTlvTypeHwType(byte[] byteArray)
        {
            var offset = 0;

            if (byteArray.Length >= offset + 2)
            {
                this.MacType = BitConverter.ToUInt16(byteArray, offset);
            }
            offset += 2;

            if (byteArray.Length >= offset + 2)
            {
                this.RadioId = BitConverter.ToUInt16(byteArray, offset);
            }
            offset += 2;

            if (byteArray.Length >= offset + 4)
            {
                this.MacStepDash = new byte[4];
                for (var i = 0; i < 4; i++)
                {
                    this.MacStepDash[i] = byteArray[i + offset];
                }
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.RadioStepDash = new byte[4];
                for (var i = 0; i < 4; i++)
                {
                    this.RadioStepDash[i] = byteArray[i + offset];
                }
            }
        }

        public ushort MacType { get; }
        public ushort RadioId { get; }
        public byte[] MacStepDash { get; }
        public byte[] RadioStepDash { get; }
    }
}
