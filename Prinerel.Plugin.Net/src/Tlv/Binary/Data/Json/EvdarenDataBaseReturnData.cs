/*
 * Response of the Evdaren database builder endpoint: the call outcome plus DbData, which is left
 * null on every failure path.
 */
using Newtonsoft.Json;

using Prinerel.Plugin.Net.Data.Generic;
using Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb;

namespace Prinerel.Plugin.Net.Tlv.Binary.Data.Json
{
    internal class EvdarenDataBaseReturnData
    {
        [JsonProperty]
        internal OperationMessage CallResult { get; set; }

        [JsonProperty]
        internal EvdarenDbData DbData { get; set; }
    }
}
