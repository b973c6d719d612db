/*
 * JSON record describing one buffer in the Evdaren database: its domain, buffer and allocation
 * ids, location, requested size, fragment limit and minimum size. Each field is an unsigned 32-bit
 * value stored under the camelCase key given by its attribute.
 */
using Newtonsoft.Json;

namespace Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.Buffers
{
    internal class EvdarenBuffer
    {
        [JsonProperty("domain")]
        internal uint Domain { get; set; }

        [JsonProperty("bufferId")]
        internal uint BufferId { get; set; }

        [JsonProperty("allocationId")]
        internal uint AllocationId { get; set; }

        [JsonProperty("bufferLocation")]
        internal uint BufferLocation { get; set; }

        [JsonProperty("requestedBufferSize")]
        internal uint RequestedBufferSize { get; set; }

        [JsonProperty("maxNumOfFragments")]
        internal uint MaxNumOfFragments { get; set; }

        [JsonProperty("minBufferSize")]
        internal uint MinBufferSize { get; set; }
    }
}
