/*
 * Describes one region by domain, id, type, name and a free-form JSON configuration, and gives it
 * value equality over all five. Names match ignoring case under the invariant culture, and
 * configurations match by deep JSON comparison, so two regions parsed from separate documents
 * compare equal when their content agrees.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Tokens;

namespace Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Regions
{
    internal class Region : IEquatable<Region>
    {
        [JsonProperty("domain")]
        internal uint Domain { get; set; }

        [JsonProperty("regionId")]
        internal uint RegionId { get; set; }

        [JsonProperty("type")]
        internal uint Type { get; set; }

        [JsonProperty("name")]
        internal string Name { get; set; } = null;

        /// <summary>
        /// Kept as a raw JObject, so any JSON shape is accepted here and is compared structurally
        /// in Equals.
        /// </summary>
        [JsonProperty("configuration")]
        internal JObject Configuration { get; set; } = null;

        public bool Equals(Region region)
        {
            if (region is null)
                return false;

            if (ReferenceEquals(this, region))
                return true;

            return Domain == region.Domain
                   && RegionId == region.RegionId
                   && Type == region.Type
                   && String.Equals(Name, region.Name, StringComparison.InvariantCultureIgnoreCase)
                   && JToken.DeepEquals(Configuration, region.Configuration);
        }

        public override bool Equals(object regionObject)
        {
            if (regionObject is null)
                return false;

            if (ReferenceEquals(this, regionObject))
                return true;

            if (regionObject.GetType() != GetType())
                return false;

            return Equals((Region) regionObject);
        }

        /// <summary>
        /// Leaves Configuration out, which is allowed because equal regions still get equal hashes;
        /// regions that differ only in configuration land in the same bucket.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = (int) Domain;
            hash = (hash * 397) ^ (int) RegionId;
            hash = (hash * 397) ^ (int) Type;
            // Hashes Name with the same case-insensitive comparer that Equals uses, so "Abc" and
            // "ABC" produce the same hash.
            hash = (hash * 397) ^ (Name == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(Name));

            return hash;
        }

        public static bool operator ==(Region firstRegion, Region secondRegion) => Equals(firstRegion, secondRegion);

        public static bool operator !=(Region firstRegion, Region secondRegion) => !Equals(firstRegion, secondRegion);
    }
}
