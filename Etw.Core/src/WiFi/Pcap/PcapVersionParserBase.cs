/*
 * GetData builds the whole capture in memory from the buffers given to the constructor, and each
 * subclass fixes only the link type written into the header. Each call enumerates the buffers
 * again and returns a new byte array with the global header followed by one record per buffer, in
 * enumeration order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Etw.Core.Api.Buffer;
using Etw.Core.Api.WiFi.Data.PcapData;
using Etw.Core.Api.WiFi.Pcap;

namespace Etw.Core.WiFi.Pcap
{
    /// <summary>
    /// Writes a classic pcap file: the <see cref="PcapWiFiHeader"/>, then one packet per etw buffer, whose payload is the
    /// captured frame, stamped with the buffer's system time.
    /// </summary>
    internal abstract class PcapVersionParserBase : IPcapVersionParser
    {
        private const ushort PcapVersionMajor = 2;
        private const ushort PcapVersionMinor = 4;
        /// <summary>
        /// Advertised to readers as the largest packet length in the file.
        /// </summary>
        private const int PcapSnaplen = 65535;

        private readonly IEnumerable<EtwBuffer> m_Buffers;
        private readonly uint m_LinkType;

        protected PcapVersionParserBase(IEnumerable<EtwBuffer> buffers, uint linkType)
        {
            // Kept as the sequence itself, not a copy, so a lazy sequence runs again on every
            // GetData call.
            m_Buffers = buffers;
            m_LinkType = linkType;
        }

        /// <inheritdoc/>
        public IEnumerable<byte> GetData()
        {
            var header = new PcapWiFiHeader { MagicNumber = PcapDefs.PcapFileMagicNumber, VersionMajor = PcapVersionMajor, VersionMinor = PcapVersionMinor, Snaplen = PcapSnaplen, Network = m_LinkType };
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // Fields go out in the order of the pcap global header, and BinaryWriter writes
                // them little-endian, so readers learn the file's byte order from the magic
                // number.
                writer.Write(header.MagicNumber);
                writer.Write(header.VersionMajor);
                writer.Write(header.VersionMinor);
                writer.Write(header.ThisZone);
                writer.Write(header.SigFigs);
                writer.Write(header.Snaplen);
                writer.Write(header.Network);
                foreach (var buffer in m_Buffers)
                {
                    // Packet header (PcapDefs.TktHeaderSize bytes): seconds and microseconds since 1970 (UTC),
                    // captured length, original length.
                    var microseconds = (buffer.SysDateTime.ToUniversalTime() - DateTime.UnixEpoch).Ticks / TimeSpan.TicksPerMicrosecond;
                    // With 1,500,000 microseconds since the epoch, the record gets 1 second and
                    // 500,000 microseconds.
                    writer.Write((uint)(microseconds / TimeSpan.MicrosecondsPerSecond));
                    writer.Write((uint)(microseconds % TimeSpan.MicrosecondsPerSecond));
                    // Captured and original length are equal because each buffer's payload is
                    // written whole.
                    writer.Write(buffer.Data.Length);
                    writer.Write(buffer.Data.Length);
                    writer.Write(buffer.Data);
                }
                // Makes sure every written byte is in the stream before ToArray copies it out.
                writer.Flush();
                return stream.ToArray();
            }
        }
    }
}
