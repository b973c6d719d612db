/*
 * Reads one unsigned 32-bit flags word from the first four bytes of a TLV value; extra bytes are
 * ignored, and a shorter value throws.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeSwSkuOptions), FwTlvStructName("FW_TLV_SW_SKU_OPTIONS_S")]
    public class FwTlvTypeSwSkuOptions : FwTlvTypeBase
    {
        internal FwTlvTypeSwSkuOptions(byte[] byteArray)
        {
            Flags = BitConverter.ToUInt32(byteArray, 0);
        }

        public uint Flags { get; }
    }
}
