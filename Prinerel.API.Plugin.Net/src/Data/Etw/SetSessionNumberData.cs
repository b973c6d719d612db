/*
 * JSON body carrying a session count under "new_sessions_num"; if the key is absent, the count
 * stays 0.
 */
using Newtonsoft.Json;

namespace Prinerel.API.Plugin.Net.Data.Etw
{
    internal class SetSessionNumberData
    {
        [JsonProperty("new_sessions_num")]
        internal int SessionNumber { get; set; }
    }
}
