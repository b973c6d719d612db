/*
 * Reads one unsigned 32-bit MAC SKU from the first four bytes of a TLV value; further bytes are
 * ignored, and fewer than four make BitConverter throw.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeSupportedMacSku), FwTlvStructName("FW_TLV_TYPE_SUPPORTED_MAC_SKU")]
    public class FwTlvTypeSupportedMacSku : FwTlvTypeBase
    {
        internal FwTlvTypeSupportedMacSku(byte[] byteArray)
        {
            this.MacSku = BitConverter.ToUInt32(byteArray, 0);
        }

        public uint MacSku { get; }
    }
}
