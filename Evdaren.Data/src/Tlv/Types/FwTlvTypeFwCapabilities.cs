/*
 * Reads Set from offset 0 and Capa from offset 4 of a firmware capabilities payload, as 32-bit
 * words. Each word is taken only when its four bytes are present. A payload under 8 bytes leaves
 * Capa at 0, and one under 4 bytes leaves both at 0.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeFwCapabilities)]
    [FwTlvStructName("FW_TLV_FW_CAPABILITIES_S")]
    public class FwTlvTypeFwCapabilities : FwTlvTypeBase
    {
        internal FwTlvTypeFwCapabilities(byte[] byteArray)
        {
            int localIndex = 0;
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                Set = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                Capa = BitConverter.ToUInt32(byteArray, localIndex);

        }
       
        public uint Set { get;}
        public uint Capa { get; }
    }
}
