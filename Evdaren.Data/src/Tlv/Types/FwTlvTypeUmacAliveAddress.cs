/*
 * Decodes a TLV value of two unsigned 32-bit addresses, ErrorInfoAddr at offset 0 and
 * DbgPrintBuffAddr at offset 4. Each one is read only when its four bytes fit, so a 6-byte value
 * sets only ErrorInfoAddr and leaves the other at 0.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeUmacAliveAddrs), FwTlvStructName("UMAC_DEBUG_ADDRS_API_S_VER_1")]
    public class FwTlvTypeUmacAliveAddress : FwTlvTypeBase
    {
        internal FwTlvTypeUmacAliveAddress(byte[] byteArray)
        {
            var offset = 0;

            if (byteArray.Length >= offset + 4)
            {
                this.ErrorInfoAddr = BitConverter.ToUInt32(byteArray, offset);
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.DbgPrintBuffAddr = BitConverter.ToUInt32(byteArray, offset);
            }
        }

        public uint ErrorInfoAddr { get; }
        public uint DbgPrintBuffAddr { get; }
    }
}
