/*
 * Parses a debug info payload. It holds the shared debug header, a 32-bit image type at offset 8,
 * and a 64-byte UTF-8 name field at offset 12 with NUL characters stripped. Numeric fields default
 * to 0 when their bytes are missing.
 */
using System;
using System.Text;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeDbgInfo)]
    [FwTlvStructName("FW_TLV_DEBUG_INFO_API_S_VER_1")]
    public class FwTlvTypeDbgInfo : FwTlvTypeBase, IFwTlvTypeDebugStruct
    {
        internal FwTlvTypeDbgInfo(byte[] byteArray)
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
                ImageType = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            // The name is read only when the whole 64-byte field fits, which needs 76 bytes in
            // all. Otherwise DebugConfigName stays null rather than empty.
            if (byteArray.Length >= localIndex + 64)
                DebugConfigName = Encoding.UTF8.GetString(byteArray, localIndex, 64).Replace("\0", string.Empty);
        }
        public FwTlvTypeDbgHeader DbgHeader { get; }

        public UInt32 ImageType { get; }
        public string DebugConfigName { get; }
    }
}
