/*
 * JSON result that pairs an OperationMessage outcome with a file path serialized under the key
 * DBGIFilePath.
 */
using Newtonsoft.Json;
using Prinerel.Data.Message;

namespace Prinerel.Plugin.Net.BT.Data
{
    internal class SVPDBGIReturnData
    {
        [JsonProperty]
        internal OperationMessage CallResult { get; set; } = null;

        [JsonProperty("DBGIFilePath")]
        internal string DbgiFilePath { get; set; } = null;
    }
}
