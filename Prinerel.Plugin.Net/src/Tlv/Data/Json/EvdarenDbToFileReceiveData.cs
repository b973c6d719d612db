/*
 * Request to write a database payload to a file; FileExtension falls back to "bin" when absent.
 */
using Newtonsoft.Json;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb;

namespace Prinerel.Plugin.Net.Tlv.Data.Json
{
    internal class EvdarenDbToFileReceiveData
    {
        [JsonProperty("FileName")]
        internal string FileName { get; set; } = null;
        
        [JsonProperty("FileExtension")]
        internal string FileExtension { get; set; } = "bin";

        [JsonProperty("EvdarenDb")]
        internal EvdarenDbData EvdarenDb { get; set; } = null;
    }
}
