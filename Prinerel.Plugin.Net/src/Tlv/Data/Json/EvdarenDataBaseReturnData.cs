/*
 * Reply pairing an operation result with a database payload, under C# property names.
 */
using Newtonsoft.Json;
using Prinerel.Data.Message;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb;

namespace Prinerel.Plugin.Net.Tlv.Data.Json
{
    internal class EvdarenDataBaseReturnData
    {
        [JsonProperty]
        internal OperationMessage CallResult { get; set; } = null;

        [JsonProperty]
        internal EvdarenDbData DbData { get; set; }
    }
}
