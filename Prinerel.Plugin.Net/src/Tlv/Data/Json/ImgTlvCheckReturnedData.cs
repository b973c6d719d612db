/*
 * Check reply: outcome plus the file's name and path, which show the canonical name after a
 * rename.
 */
using Newtonsoft.Json;
using Prinerel.Data.Message;

namespace Prinerel.Plugin.Net.Tlv.Data.Json
{
    internal class ImgTlvCheckReturnedData
    {
        [JsonProperty]
        internal OperationMessage CallResult { get; set; } = null;

        [JsonProperty]
        internal string FileName { get; set; } = null;

        [JsonProperty]
        internal string FilePath { get; set; } = null;
    }
}
