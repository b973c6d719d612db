/*
 * Parses a debug configuration set payload. It starts with the shared debug header, followed by
 * three 32-bit fields at offsets 8, 12 and 16. A variable-length array of 32-bit addresses fills
 * the rest of the payload. Each fixed word is read only when its four bytes fit, and otherwise
 * stays 0.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeDbgConfigSet)]
    [FwTlvStructName("FW_TLV_DEBUG_CONFIG_SET_API_S_VER_1")]
    public class FwTlvTypeDbgConfigSet : FwTlvTypeBase, IFwTlvTypeDebugStruct
    {
        internal FwTlvTypeDbgConfigSet(byte[] byteArray)
        {
            int localIndex = 0;
            DbgHeader = new FwTlvTypeDbgHeader();
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                DbgHeader.TlvDataVersion = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                DbgHeader.Domain = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);

            if (byteArray.Length >= localIndex + sizeof(UInt32))
                TimePoint = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                ConfigSetType = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                AddressOffset = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);

            // The address count is the remaining whole words. 30 bytes give (30-20)/4 = 2
            // addresses. A payload shorter than 20 bytes gives none.
            int addrLen = Math.Max(byteArray.Length - localIndex, 0)/4;
            // Addresses is always allocated, so callers get an empty array rather than null. A
            // trailing partial word, such as the 2 extra bytes of a 30-byte payload, is dropped by
            // the integer division.
            Addresses = new UInt32[addrLen];
            for (int i = 0; i < addrLen; ++i)
            {
                byte[] tmpArray=new byte[4];
                // Address i is taken from offset 20 + 4*i and decoded in machine byte order, the
                // same as the fixed fields.
                Array.Copy(byteArray, localIndex + i*4, tmpArray, 0, 4);
                Addresses[i] = BitConverter.ToUInt32(tmpArray, 0);
            }
        }

        public FwTlvTypeDbgHeader DbgHeader { get; }
        public uint TimePoint { get;}
        public uint ConfigSetType { get;}
        public uint AddressOffset { get; }
        public uint[] Addresses { get;}
    }
}
