/*
 * Reply carrying an operation result and a list of commands; internal properties are serialized
 * because they carry JsonProperty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Prinerel.Data.Message;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Commands;

namespace Prinerel.Plugin.Net.Tlv.Data.Json
{
    internal class EvdarenDataBaseCommandsReturnData
    {
        [JsonProperty]
        internal OperationMessage CallResult { get; set; } = null;

        [JsonProperty]
        internal IEnumerable<Command> Commands { get; set; }
    }
}
