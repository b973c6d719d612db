/*
 * Deserialization target for a JSON object that holds a list of captured ETW events.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Prinerel.API.Plugin.Net.Data.Etw
{
    internal class EtwEvents
    {
        [JsonProperty]
        internal IEnumerable<EtwEvent> Events { get; set; }
    }
}
