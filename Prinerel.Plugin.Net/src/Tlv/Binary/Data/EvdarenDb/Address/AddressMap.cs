/*
 * Serializable pair of an unsigned address and value, listed under a config set's address array.
 */
using Newtonsoft.Json;

namespace Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.Address
{
    internal class AddressMap
    {
        [JsonProperty("address")]
        internal uint Address { get; set; }

        [JsonProperty("value")]
        internal uint Value { get; set; }
    }
}
