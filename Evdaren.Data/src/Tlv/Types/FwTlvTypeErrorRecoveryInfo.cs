/*
 * Reads an address from offset 0 and a size from offset 4 of a TLV payload, each as a 32-bit word
 * in machine byte order. A missing word leaves its property at 0, and bytes past offset 8 are
 * ignored.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeErrorRecoveryInfo)]
    [FwTlvStructName("FW_TLV_ERR_RECOVERY_INFO_S")]
    public class FwTlvTypeErrorRecoveryInfo : FwTlvTypeBase
    {
        internal FwTlvTypeErrorRecoveryInfo(byte[] byteArray)
        {
            int localIndex = 0;

            if (byteArray.Length >= localIndex + sizeof(UInt32))
                Address = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                Size = BitConverter.ToUInt32(byteArray, localIndex);

        }

        public uint Address { get;}
        public uint Size { get; }
    }
}
