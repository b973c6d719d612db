/*
 * Carries the outcome of a service call as a success flag plus a human-readable message,
 * serialized as JSON.
 */
using Newtonsoft.Json;

namespace Prinerel.Plugin.Net.Data.Generic
{
    internal class OperationMessage
    {
        [JsonProperty]
        internal bool Result { get; set; }

        [JsonProperty]
        internal string Message { get; set; }
    }
}
