/*
 * Picks a pcap parser from the version field of the ETW buffers: when all buffers have version 0
 * it returns ZeroVersionPcapParser, and when all have version 1 it returns OneVersionPcapParser.
 */
namespace Etw.Core.Api.WiFi.Pcap
{
    using System.Collections.Generic;
    using System.Linq;
    using Api.Buffer;
    using Api.WiFi.Pcap;
    using Etw.Core.WiFi.Pcap;

    public class PcapVersionParserFactory : IPcapVersionParserFactory
    {
        public static IPcapVersionParserFactory CreateNew() => new PcapVersionParserFactory();
        internal PcapVersionParserFactory()
        {
        }

        /// <summary>
        /// Returns null for an empty sequence or for mixed versions, for example 1, 1, 0. The
        /// sequence is enumerated up to three times, so a lazy source runs again each time.
        /// </summary>
        public IPcapVersionParser GetVersionPcapParser(IEnumerable<EtwBuffer> buffers)
        {
            if (!buffers.Any())
            {
                return null;
            }
            if (buffers.All(buffer => buffer.Version == 0))
            {
                return new ZeroVersionPcapParser(buffers);
            }

            if (buffers.All(buffer => buffer.Version == 1))
            {
                return new OneVersionPcapParser(buffers);
            }

            return null;
        }
    }
}
