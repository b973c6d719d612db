/*
 * Parses a debug buffer allocation payload as seven consecutive 32-bit words. The first two form
 * the shared debug header and the other five are allocation fields, stored in declaration order
 * from offset 8. A word is read only when its four bytes fit, so a truncated payload leaves the
 * later fields at 0. A 28-byte payload fills every field, and any bytes beyond that are ignored.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeDbgBufferAllocation)]
    [FwTlvStructName("FW_TLV_DEBUG_BUFFER_ALLOCATION_API_S_VER_1")]
    public class FwTlvTypeDbgBufferAllocation : FwTlvTypeBase, IFwTlvTypeDebugStruct
    {
        internal FwTlvTypeDbgBufferAllocation(byte[] byteArray)
        {
            int localIndex = 0;
            // The header object is created before any length check, so DbgHeader is never null.
            // For an empty payload its fields simply stay 0.
            DbgHeader = new FwTlvTypeDbgHeader();
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                DbgHeader.TlvDataVersion = BitConverter.ToUInt32(byteArray,localIndex);
            localIndex += sizeof(UInt32);
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                DbgHeader.Domain = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);

            // The remaining fields sit at offsets 8, 12, 16, 20 and 24. A 22-byte payload, for
            // example, sets the first three of them and leaves MaxNumOfFragments and MinBufferSize
            // at 0.
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                AllocationId = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                BufferLocation = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                RequestedBufferSize = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                MaxNumOfFragments = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                MinBufferSize = BitConverter.ToUInt32(byteArray, localIndex);

        }
        public FwTlvTypeDbgHeader DbgHeader { get; }


        public uint AllocationId { get;}
        public uint BufferLocation { get;}
        public uint RequestedBufferSize { get; }
        public uint MaxNumOfFragments { get;}
        public uint MinBufferSize { get; }
    }
}
