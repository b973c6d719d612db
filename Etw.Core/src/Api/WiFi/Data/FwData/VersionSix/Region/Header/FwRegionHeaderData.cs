/*
 * Decodes a firmware region header event from a byte payload into an EvdarenRegionHeader plus
 * trigger and size fields. The constructor reads the fields in a fixed order from LastIndex and
 * advances it after each one. The EventReason getter then chooses between the two trigger values
 * read there.
 */
namespace Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Header
{
    using System;
    using System.Linq;
    using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
    using General;
    using Evdaren.Data.Region;

    [EventType(21, 6)]
    public class FwRegionHeaderData : GenericInfo
    {
        private readonly uint m_TriggerReason;

        public EvdarenRegionHeader EvdarenHeader { get; } = new EvdarenRegionHeader()
        {
            HeaderDescriptor = new EvdarenRegionHeaderDescriptor()
        };

        /// <summary>
        /// From LastIndex it expects two 16-bit values, four 32-bit values and a 32-bit name length
        /// before the name bytes, so 24 bytes come before the name; a shorter array makes
        /// BitConverter throw.
        /// </summary>
        internal FwRegionHeaderData(byte[] arr) : base(Enumerable.Empty<byte>().ToArray())
        {
            TriggerId = BitConverter.ToUInt16(arr, LastIndex);
            LastIndex += 2;
            m_TriggerReason = BitConverter.ToUInt16(arr, LastIndex);
            LastIndex += 2;
            EvdarenHeader.RegionId = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            EvdarenHeader.RegionType = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            EvdarenHeader.NumberOfRanges = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            RegionDataSize = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += 4;
            var size = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;

            // Takes up to size bytes after the length field and drops every zero byte, so padding
            // or a terminator never reaches the decoded name; LastIndex is not moved past these
            // bytes.
            var regionName = arr.Skip(LastIndex).Take(size).Where(b => b != 0).ToArray();

            EvdarenHeader.HeaderDescriptor.RegionName = System.Text.Encoding.Default.GetString(regionName);
        }

        public override int EventReason
        {
            // A non-zero trigger reason wins over the trigger id: with TriggerId 7 and reason 0
            // the result is 7, and with reason 3 it is 3.
            get {
                if (m_TriggerReason != 0)
                    return (int)m_TriggerReason;
                return (int)TriggerId;
            }
            // Assignments are ignored, because the value always comes from the two parsed fields.
            internal set
            {
            }
        }

        public uint TriggerId { get; }
        public uint RegionDataSize { get; }
    }
}
