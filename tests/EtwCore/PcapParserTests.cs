/*
 * Checks that the pcap parser for a buffer's version writes the classic 24-byte file header with
 * that version's link type, then a 16-byte record header and the frame.
 */
using System;
using System.Linq;
using Etw.Core.Api.Buffer;
using Etw.Core.Api.WiFi.Pcap;
using Xunit;

namespace WtfBox.Net.Tests.EtwCore
{
    public class PcapParserTests
    {
        [Theory]
        [InlineData(0, 105u)]
        [InlineData(1, 127u)]
        public void ParserWritesTheClassicHeaderThenOnePacketPerBuffer(int version, uint linkType)
        {
            var frame = new byte[] { 0x80, 0x00, 0xAA };
            var buffers = new[] { new EtwBuffer { Version = version, SysDateTime = new DateTime(2024, 1, 1, 0, 0, 1, 500, DateTimeKind.Utc), Data = frame } };

            var pcap = PcapVersionParserFactory.CreateNew().GetVersionPcapParser(buffers).GetData().ToArray();

            // Words: magic, version 2.4, zone, sigfigs, snap length, link type, then seconds,
            // 500000 µs from the 500 ms, and length 3 twice.
            Assert.Equal(new uint[] { 0xA1B2C3D4, 0x00040002, 0, 0, 65535, linkType, 1704067201, 500000, 3, 3 },
                Enumerable.Range(0, 10).Select(index => BitConverter.ToUInt32(pcap, 4 * index)));
            Assert.Equal(frame, pcap.Skip(40));
        }
    }
}
