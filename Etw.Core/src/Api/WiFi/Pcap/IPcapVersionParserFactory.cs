using System.Collections.Generic;
using Etw.Core.Api.Buffer;

namespace Etw.Core.Api.WiFi.Pcap
{
    /// <summary>
    /// Provide apis for getting pcap version parser.
    /// </summary>
    public interface IPcapVersionParserFactory
    {
        /// <summary>
        /// Gets version pcap parser based on what version the buffer is.
        /// </summary>
        /// <param name="buffers">Etw buffers.<see cref="EtwBuffer"/>.</param>
        IPcapVersionParser GetVersionPcapParser(IEnumerable<EtwBuffer> buffers);
    }
}
