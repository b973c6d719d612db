/*
 * Reply giving an operation result with the produced file's name and path.
 */
using Newtonsoft.Json;
using Prinerel.Data.Message;

namespace Prinerel.Plugin.Net.Tlv.Data.Json
{
    internal class TlvToFileReturnData
    {
        [JsonProperty]
        internal OperationMessage CallResult { get; set; } = null;

        [JsonProperty]
        internal string FileName { get; set; } = null;

        [JsonProperty]
        internal string FilePath { get; set; } = null;
    }
}
