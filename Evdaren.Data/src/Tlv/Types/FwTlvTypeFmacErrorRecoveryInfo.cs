/*
 * Reads the FMAC recovery buffer's address and length as consecutive 32-bit words at offsets 0 and
 * 4 of the payload.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeFmacErrorRecoveryInfo)]
    [FwTlvStructName("FW_TLV_FMAC_ERROR_RECOVERY_INFO_S")]
    public class FwTlvTypeFmacErrorRecoveryInfo : FwTlvTypeBase
    {
        internal FwTlvTypeFmacErrorRecoveryInfo(byte[] byteArray)
        {
            int localIndex = 0;
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                FmacRecoverBufferAddress = BitConverter.ToUInt32(byteArray, localIndex);
            // The offset advances whether or not the address was read. The length needs 8 bytes in
            // all, so a 6-byte payload sets only the address and the length stays 0.
            localIndex += sizeof(UInt32);
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                FmacRecoverBufferLength = BitConverter.ToUInt32(byteArray, localIndex);
            
        }

        public uint FmacRecoverBufferAddress { get;}
        public uint FmacRecoverBufferLength { get; }
    }
}
