using Newtonsoft.Json;

namespace Prinerel.API.Plugin.Net.Data
{
    /// <summary>
    /// Result and message pair shaped like OperationReturnData, but with no type link between the
    /// two.
    /// </summary>
    internal class OperationMessage
    {
        /// <summary>
        /// Operation result
        /// </summary>
        [JsonProperty]
        internal bool Result { get; set; }


        /// <summary>
        /// Execution result message
        /// </summary>
        [JsonProperty]
        internal string Message { get; set; }
    }
}
