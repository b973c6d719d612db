/*
 * A result flag and message envelope returned by endpoints; the generic subclass adds a typed Data
 * payload.
 */
using Newtonsoft.Json;

namespace Prinerel.API.Plugin.Net.Data
{
    internal class OperationReturnData
    {
        /// <summary>
        /// Operation result
        /// </summary>
        [JsonProperty]
        internal bool Result { get; set; }

        /// <summary>
        /// Operation status message
        /// </summary>
        [JsonProperty]
        internal string Message { get; set; }
    }

    internal class OperationReturnDataGeneric<TReturnType>
        : OperationReturnData
    {
        /// <summary>
        /// The payload is serialized next to Result and Message.
        /// </summary>
        [JsonProperty]
        internal TReturnType Data { get; set; }
    }
}
