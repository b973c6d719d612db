using System.Collections.Generic;
using Etw.Core.Api.Buffer;
using Etw.Core.Api.WiFi.Data.PcapData;

namespace Etw.Core.WiFi.Pcap
{
    /// <summary>
    /// Pcap parser for version 0 sniffer events, whose payload is a bare IEEE 802.11 frame.
    /// </summary>
    internal class ZeroVersionPcapParser : PcapVersionParserBase
    {
        internal ZeroVersionPcapParser(IEnumerable<EtwBuffer> buffers) : base(buffers, PcapDefs.LinkTypeIeee80211)
        {
        }
    }
}
