/*
 * Request naming the uploaded file to check.
 */
using Newtonsoft.Json;

namespace Prinerel.Plugin.Net.Tlv.Data.Json
{
    internal class ImgTlvCheckReceivedData
    {
        [JsonProperty("externalImage")]
        internal string externalImage { get; set; } = null;
    }
}
