/*
 * Request and response types for the TLV endpoints. The request carries a file path under the key
 * TlvFilePath; the response pairs the call outcome with the parsed TLVs as JSON objects under the
 * key tlv.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Prinerel.Plugin.Net.Data.Generic;

namespace Prinerel.Plugin.Net.Tlv.Binary.Data.Json
{
    internal class TlvFileReceiveData
    {
        [JsonProperty(nameof(TlvFilePath))]
        internal string TlvFilePath { get; set; }
    }

    internal class TlvFileReturnData
    {
        [JsonProperty]
        internal OperationMessage CallResult { get; set; }

        [JsonProperty("tlv")]
        internal IList<JObject> Tlvs { get; set; }
    }
}
