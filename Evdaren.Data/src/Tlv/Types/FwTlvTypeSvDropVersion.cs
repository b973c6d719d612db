/*
 * Reads one unsigned 32-bit drop value from the first four bytes of a TLV value; extra bytes are
 * ignored, and fewer than four make BitConverter throw.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeSvDropVersion), FwTlvStructName("FW_TLV_TYPE_SV_DROP_VERSION")]

    public class FwTlvTypeSvDropVersion : FwTlvTypeBase
    {
        internal FwTlvTypeSvDropVersion(byte[] byteArray)
        {
            SvDrop = BitConverter.ToUInt32(byteArray, 0);
        }

        public uint SvDrop { get; }
    }
}
