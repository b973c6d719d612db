/*
 * Takes the first 32-bit word of the payload as the API version. There is no length check, so a
 * payload under four bytes makes BitConverter throw.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeFmacApiVersion)]
    [FwTlvStructName("FW_TLV_FMAC_API_VERSION_S")]
    public class FwTlvTypeFmacApiVersion : FwTlvTypeBase
    {
        internal FwTlvTypeFmacApiVersion(byte[] byteArray)
        {

            ApiVersion = BitConverter.ToUInt32(byteArray, 0);
        }
        public uint ApiVersion { get;}
    }
}
