using System.Collections.Generic;
using Etw.Core.Api.Buffer;
using Etw.Core.Api.WiFi.Data.PcapData;

namespace Etw.Core.WiFi.Pcap
{
    /// <summary>
    /// Pcap parser for version 1 sniffer events, whose payload is an IEEE 802.11 frame behind its radio tap header.
    /// </summary>
    internal class OneVersionPcapParser : PcapVersionParserBase
    {
        internal OneVersionPcapParser(IEnumerable<EtwBuffer> buffers) : base(buffers, PcapDefs.LinkTypeIeee80211RadioTap)
        {
        }
    }
}
