/*
 * Holds a token id, which is -1 when the JSON has no "id" key, and two string lists, "config" and
 * "dynamic", that start empty rather than null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Tokens
{
    internal class TokenFlags
    {
        [JsonProperty("id")]
        internal int TokenId { get; set; } = -1;

        [JsonProperty("config")]
        internal List<string> Config { get; set; } = new List<string>();

        [JsonProperty("dynamic")]
        internal List<string> Dynamic { get; set; } = new List<string>();
    }
}
