/*
 * Token settings in the info header. TokenId defaults to -1 and both string lists start empty, so
 * an unset instance still serializes with every key present.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.Tokens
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
