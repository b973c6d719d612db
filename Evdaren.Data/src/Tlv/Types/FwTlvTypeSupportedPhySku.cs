/*
 * Reads one unsigned 32-bit PHY SKU from the first four bytes of a TLV value; further bytes are
 * ignored, and fewer than four make BitConverter throw.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeSupportedPhySku), FwTlvStructName("FW_TLV_TYPE_SUPPORTED_PHY_SKU")]
    public class FwTlvTypeSupportedPhySku : FwTlvTypeBase
    {
        internal FwTlvTypeSupportedPhySku(byte[] byteArray)
        {
            this.PhySku = BitConverter.ToUInt32(byteArray, 0);
        }

        public uint PhySku { get; }
    }
}
