/*
 * Holds one ETW event as its id, version, provider, timestamp and a private copy of its payload
 * bytes. Data trims the payload lazily: on the first read, a two-byte length prefix is removed if
 * it matches the remaining byte count, and the result is cached. Equality and hashing both read
 * Data, so comparing or hashing an instance triggers that trim first.
 */
using Microsoft.Diagnostics.Tracing;
using System;
using System.Linq;

namespace Etw.Core.Api.DataCollector.RealTime.Data
{
    /// <inheritdoc />
    [Serializable]
    public class RealTimeData : IRealTimeData, IEquatable<RealTimeData>
    {
        private const int MessageHeaderSize = sizeof(UInt16);
        private byte[] m_InternalData;
        private bool m_HasDataBeenChecked;

        internal RealTimeData(TraceEvent traceEvent) 
                         : this((int)traceEvent.ID, traceEvent.Version, traceEvent.ProviderGuid, traceEvent.TimeStamp, traceEvent.EventData())
        {

        }

        internal RealTimeData(int eventId, int eventVersion, Guid providerGuid, DateTime systemTime, byte[] data)
        {
            EventId = eventId;
            EventVersion = eventVersion;
            ProviderGuid = providerGuid;
            SystemTime = systemTime;
            // Copying the array keeps later changes to the caller's buffer out of this instance.
            m_InternalData = data.ToArray();
            m_HasDataBeenChecked = false;
        }

        /// <inheritdoc />
        public int EventId { get; }

        /// <inheritdoc />
        public int EventVersion { get; }

        /// <inheritdoc />
        public Guid ProviderGuid { get; }

        /// <inheritdoc />
        public DateTime SystemTime { get; }

        /// <inheritdoc />
        public byte[] Data => GetDataInternal();

        public static bool operator ==(RealTimeData firstRealTimeData, RealTimeData secondRealTimeData)
        {
            // object.Equals treats two nulls as equal and one null as unequal, and otherwise calls
            // the virtual Equals(object).
            return object.Equals(firstRealTimeData, secondRealTimeData);
        }

        public static bool operator !=(RealTimeData firstRealTimeData, RealTimeData secondRealTimeData)
        {
            return !object.Equals(firstRealTimeData, secondRealTimeData);
        }

        public override bool Equals(object data)
        {
            if (data == null)
            {
                return false;
            }

            // Both operands are typed as object here, so this is a reference comparison and does
            // not recurse into the overloaded operator.
            if (this == data)
            {
                return true;
            }

            if (data.GetType() != GetType())
            {
                return false;
            }

            return Equals((RealTimeData)data);
        }

        /// <inheritdoc />
        public bool Equals(RealTimeData realTimeData)
        {
            if (ReferenceEquals(realTimeData, null))
            {
                return false;
            }

            if (ReferenceEquals(this, realTimeData))
            {
                return true;
            }

            // Reading Data on both sides means each payload is compared after its optional prefix
            // trim.
            if (EventId == realTimeData.EventId && EventVersion == realTimeData.EventVersion && Data.SequenceEqual(realTimeData.Data)
                          && ProviderGuid.Equals(realTimeData.ProviderGuid) && SystemTime.Equals(realTimeData.SystemTime))
            {
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = EventId;
                // The payload is folded byte by byte, so equal byte sequences give equal hashes
                // even in different arrays.
                hashCode = (hashCode * 397) ^ (Data != null ? Data.Aggregate(17, (hash, value) => (hash * 31) + value) : 0);
                hashCode = (hashCode * 397) ^ ProviderGuid.GetHashCode();
                hashCode = (hashCode * 397) ^ SystemTime.GetHashCode();
                return hashCode;
            }
        }

        private byte[] GetDataInternal()
        {
            if (m_HasDataBeenChecked)
            {
                return m_InternalData;
            }

            // The first two bytes are read in machine byte order as a candidate payload length; a
            // shorter payload has none.
            var dataAboutDataSize = m_InternalData.Length >= MessageHeaderSize ? BitConverter.ToUInt16(m_InternalData, 0) : (int?)null;

            // For a 5-byte payload whose first two bytes read as 3, this is 3; a 0- or 1-byte
            // payload gives a null prefix, so the comparison below is false.
            var actualDataSize = m_InternalData.Length - MessageHeaderSize;

            if (actualDataSize == dataAboutDataSize)
            {
                m_InternalData = m_InternalData.Skip(MessageHeaderSize).ToArray();
            }

            // The flag makes the trim happen only once, so trimmed data whose new first bytes
            // happen to match is not trimmed again.
            m_HasDataBeenChecked = true;

            return m_InternalData;
        }
    }
}
