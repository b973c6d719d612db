/*
 * JSON record for one config set: its id, domain, time point, type and address offset, followed by
 * a list of address/value pairs.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.Address;

namespace Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.ConfigSets
{
    internal class ConfigSet
    {
        [JsonProperty("configsetId")]
        internal uint ConfigSetId { get; set; }

        [JsonProperty("domain")]
        internal uint Domain { get; set; }

        [JsonProperty("timePoint")]
        internal uint TimePoint { get; set; }

        [JsonProperty("configSetType")]
        internal uint ConfigSetType { get; set; }

        [JsonProperty("addressOffset")]
        internal uint AddressOffset { get; set; }

        /// <summary>
        /// Defaults to true, so incoming JSON without this key leaves the offset shown.
        /// </summary>
        [JsonProperty("showAddressOffset")]
        internal bool ShowAddressOffset { get; set; } = true;

        /// <summary>
        /// Starts as an empty list, so an instance with no addresses serializes as an empty array
        /// instead of null.
        /// </summary>
        [JsonProperty("address")]
        internal List<AddressMap> Addresses { get; set; } = new List<AddressMap>();
    }
}
