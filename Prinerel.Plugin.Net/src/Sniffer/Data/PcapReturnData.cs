/*
 * Response of the pcap conversion endpoint: the call outcome plus the paths of every .pcap file
 * written.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using Prinerel.Plugin.Net.Data.Generic;

namespace Prinerel.Plugin.Net.Sniffer.Data
{
    internal class PcapReturnData
    {
        [JsonProperty]
        internal OperationMessage CallResult { get; set; }

        [JsonProperty]
        internal IEnumerable<string> ParsedFiles { get; set; }
    }
}
