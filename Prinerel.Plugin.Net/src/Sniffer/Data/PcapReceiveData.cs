/*
 * Request body naming the folder whose .etl files get converted.
 */
using Newtonsoft.Json;

namespace Prinerel.Plugin.Net.Sniffer.Data
{
    internal class PcapReceiveData
    {
        [JsonProperty]
        internal string SnifferEtlFolderName { get; set; }
    }
}
