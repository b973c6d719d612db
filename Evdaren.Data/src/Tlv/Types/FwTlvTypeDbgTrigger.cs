/*
 * Decodes a debug trigger payload in a single constructor pass into a header, eleven 32-bit
 * settings and a raw byte tail. Each fixed word is read only when its four bytes are present. The
 * running index advances unconditionally, so each field keeps its fixed offset. The tail is taken
 * from offset 52 regardless of how much of the fixed part was present.
 */
using System;
using System.Linq;
using Types.Extensions.Arrays;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// Trigger record: header, then eleven 32-bit words from offset 8 to 48, then an opaque tail
    /// kept as raw bytes.
    /// </summary>
    [FwTlvType(FwTlvTypes.FwTlvTypeDbgTrigger)]
    [FwTlvStructName("FW_TLV_DEBUG_TRIGGER_API_S_VER_1")]
    public class FwTlvTypeDbgTrigger : FwTlvTypeBase, IFwTlvTypeDebugStruct
    {
        internal FwTlvTypeDbgTrigger(byte[] byteArray)
        {

            int localIndex = 0;

            DbgHeader = new FwTlvTypeDbgHeader();
            // The literal 0 here is the same offset as localIndex at this point.
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                DbgHeader.TlvDataVersion = BitConverter.ToUInt32(byteArray, 0);
            localIndex += sizeof(UInt32);
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                DbgHeader.Domain = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);

            // The settings sit at offsets 8, 12, 16 and so on up to 48, in declaration order.
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                TimePoint = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                TriggerReason = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                TriggerPolicyMask = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                DumpDelayUsec = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                OccurrencesLimit = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            // All fields are length-guarded, so a short payload leaves the later ones at zero.
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                StopDumpLimit = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                IgnoreConsecUsec = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                ResetFwMode = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                MultiDutTrigger = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                RegionsListMask1 = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            // This is the last fixed word, at 48. A 50-byte payload leaves it zero.
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                RegionsListMask2 = BitConverter.ToUInt32(byteArray, localIndex);
            // The index is now 52 for any payload length, so the tail never overlaps the fixed
            // fields.
            localIndex += sizeof(UInt32);

            // Bytes from offset 52 onward are kept unparsed. A payload of 52 bytes or fewer gives
            // an empty array.
            Data = byteArray.Skip(localIndex).ToArray();

       }
        /// <summary>
        /// Always allocated before parsing, so it is never null.
        /// </summary>
        public FwTlvTypeDbgHeader DbgHeader { get; }

        public uint TimePoint { get; }
        public uint TriggerReason { get; }
        public uint TriggerPolicyMask { get;}
        public uint DumpDelayUsec { get;}
        public uint OccurrencesLimit { get;}
        public uint StopDumpLimit { get; }
        public uint IgnoreConsecUsec { get; }
        public uint ResetFwMode { get;}
        public uint MultiDutTrigger { get; }
        public uint RegionsListMask1 { get; }
        public uint RegionsListMask2 { get;}
        /// <summary>
        /// Never null. For example, a 60-byte payload gives 8 bytes here, and a 40-byte payload
        /// gives none.
        /// </summary>
        public byte[] Data { get; }

    }
}
