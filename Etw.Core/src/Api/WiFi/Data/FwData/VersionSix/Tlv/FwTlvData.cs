/*
 * Reads the header of one type-length-value block from a payload: a 32-bit source, a 32-bit size
 * and then the value bytes.
 */
namespace Etw.Core.Api.WiFi.Data.FwData.VersionSix.Tlv
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
    using General;
    [EventType(23, 6)]
    public class FwTlvData : GenericInfo
    {
        internal FwTlvData(byte[] arr) : base(Enumerable.Empty<byte>().ToArray())
        {
            TlvSource = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += 4;
            Size = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += 4;
            // Data is a deferred query over arr that is evaluated again on each enumeration; if
            // fewer than Size bytes remain, it simply yields fewer.
            Data = arr.Skip(LastIndex).Take((int)Size);
        }

        /// <summary>
        /// Not taken from the payload, so it stays 0 unless internal code sets it.
        /// </summary>
        public override int EventReason { get; internal set; }

        public uint TlvSource { get; }

        public uint Size { get; }

        public IEnumerable<byte> Data { get; }
    }
}
