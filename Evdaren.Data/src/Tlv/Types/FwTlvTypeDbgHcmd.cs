/*
 * Parses a host-command debug payload made of fields of several widths. It starts with the shared
 * debug header and two 32-bit words, followed by two single bytes at offsets 16 and 17 and a
 * 16-bit value at offset 18. Everything from offset 20 onward becomes a hex string through the
 * ToHexStringFlat extension.
 */
using System;
using System.Linq;
using Types.Extensions.Arrays;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeDbgHcmd)]
    [FwTlvStructName("FW_TLV_DEBUG_HCMD_API_S_VER_1")]
    public class FwTlvTypeDbgHcmd : FwTlvTypeBase, IFwTlvTypeDebugStruct
    {
        internal FwTlvTypeDbgHcmd(byte[] byteArray)
        {
            int localIndex=0;

            DbgHeader = new FwTlvTypeDbgHeader();
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                DbgHeader.TlvDataVersion = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                DbgHeader.Domain = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);

            if (byteArray.Length >= localIndex + sizeof(UInt32))
                TimePoint=BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);

            if (byteArray.Length >= localIndex + sizeof(UInt32))
                PeriodMsec = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            // Each length check uses its own field's width, so a 17-byte payload sets Id but
            // leaves Group and SeqNum at 0.
            if (byteArray.Length >= localIndex + sizeof(byte))
                Id = byteArray[localIndex];
            localIndex += sizeof(byte);
            if (byteArray.Length >= localIndex + sizeof(byte))
                Group = byteArray[localIndex];
            localIndex += sizeof(byte);

            if (byteArray.Length >= localIndex + sizeof(UInt16))
                SeqNum = BitConverter.ToUInt16(byteArray, localIndex);
            localIndex += sizeof(UInt16);

            // localIndex is 20 at this point whatever the payload length. Skipping past the end
            // yields no bytes, so a payload of 20 bytes or fewer passes an empty array to
            // ToHexStringFlat.
            CmdData = byteArray.Skip(localIndex).ToArray().ToHexStringFlat();
        }
        public FwTlvTypeDbgHeader DbgHeader { get; }

        public uint TimePoint { get;}
        public uint PeriodMsec { get;}
        public byte Id { get; }
        public byte Group { get; }
        public UInt16 SeqNum { get; }
        public String CmdData { get;}
    }
}
