/*
 * Seven-field buffer description read from JSON, with value equality over all seven fields. The
 * operators, Equals and GetHashCode all agree, so equal buffers hash alike.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Buffers
{
    /// <summary>
    ///     Evdaren buffer property struct.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class EvdarenBuffer : IEquatable<EvdarenBuffer>
    {
        /// <summary>
        ///     Evdaren buffer domain.
        /// </summary>
        [JsonProperty("domain")]
        internal uint Domain { get; set; }

        /// <summary>
        ///     Evdaren buffer ID.
        /// </summary>
        [JsonProperty("bufferId")]
        internal uint BufferId { get; set; }

        /// <summary>
        ///     Evdaren buffer allocation ID.
        /// </summary>
        [JsonProperty("allocationId")]
        internal uint AllocationId { get; set; }

        /// <summary>
        ///     Evdaren buffer location.
        /// </summary>
        [JsonProperty("bufferLocation")]
        internal uint BufferLocation { get; set; }

        /// <summary>
        ///     Evdaren buffer requested buffer size.
        /// </summary>
        [JsonProperty("requestedBufferSize")]
        internal uint RequestedBufferSize { get; set; }

        /// <summary>
        ///     Evdaren buffer maximum number of fragments.
        /// </summary>
        [JsonProperty("maxNumOfFragments")]
        internal uint MaxNumOfFragments { get; set; }

        /// <summary>
        ///     Evdaren buffer minimum buffer size.
        /// </summary>
        [JsonProperty("minBufferSize")]
        internal uint MinBufferSize { get; set; }

        /// <inheritdoc />
        public bool Equals(EvdarenBuffer evdarenBuffer)
        {
            if (evdarenBuffer is null)
                return false;

            if (ReferenceEquals(this, evdarenBuffer))
                return true;

            // Every field must match; there is no partial or case-based rule as there is in
            // Command.
            return Domain == evdarenBuffer.Domain && BufferId == evdarenBuffer.BufferId && AllocationId == evdarenBuffer.AllocationId && BufferLocation == evdarenBuffer.BufferLocation && RequestedBufferSize == evdarenBuffer.RequestedBufferSize && MaxNumOfFragments == evdarenBuffer.MaxNumOfFragments && MinBufferSize == evdarenBuffer.MinBufferSize;
        }

        /// <inheritdoc />
        public override bool Equals(object evdarenBuffer)
        {
            if (evdarenBuffer is null)
                return false;

            if (ReferenceEquals(this, evdarenBuffer))
                return true;

            return evdarenBuffer.GetType() == GetType() && Equals((EvdarenBuffer) evdarenBuffer);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked casts turn uint values above int.MaxValue into negative ints, and the
                // multiply is allowed to wrap. For example, Domain 1 and BufferId 2 give 1 * 397 ^
                // 2 = 399 after two steps.
                var hashCode = (int) Domain;
                hashCode = hashCode * 397 ^ (int) BufferId;
                hashCode = hashCode * 397 ^ (int) AllocationId;
                hashCode = hashCode * 397 ^ (int) BufferLocation;
                hashCode = hashCode * 397 ^ (int) RequestedBufferSize;
                hashCode = hashCode * 397 ^ (int) MaxNumOfFragments;
                hashCode = hashCode * 397 ^ (int) MinBufferSize;
                return hashCode;
            }
        }

        /// <summary>
        /// Null-safe through the static object.Equals; two null buffers compare equal.
        /// </summary>
        public static bool operator ==(EvdarenBuffer firstEvdarenBuffer, EvdarenBuffer secondBuffer)
        {
            return Equals(firstEvdarenBuffer, secondBuffer);
        }

        public static bool operator !=(EvdarenBuffer firstEvdarenBuffer, EvdarenBuffer secondBuffer)
        {
            return !Equals(firstEvdarenBuffer, secondBuffer);
        }
    }
}
