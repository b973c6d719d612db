/*
 * Request naming one TLV file.
 */
using Newtonsoft.Json;

namespace Prinerel.Plugin.Net.Tlv.Data.Json
{
    internal class TlvFileReceiveData
    {
        [JsonProperty("TlvFileName")]
        internal string TlvFileName { get; set; } = null;
    }
}
