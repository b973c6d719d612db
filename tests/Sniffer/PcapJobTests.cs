using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using WtfBox.Net.Tests.Host;
using Xunit;

namespace WtfBox.Net.Tests.Sniffer
{
    /// <summary>
    /// PcapService (003) through the gateway: sniffer event files written by hand become pcap files beside them.
    /// </summary>
    [Collection("Host")]
    public class PcapJobTests
    {
        private const string Sniffer = "2ebab96c-dfec-454c-84e9-00cad4d35b0d";
        private const string Frame = "80000000ffffffffffff0011223344550011223344551000";
        private const string RadioTap = "0000080000000000";

        private static void WriteEtl(string folder, string name, params string[] events)
        {
            // CreateDirectory succeeds when the folder already exists, so several files can be
            // written into one folder.
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, name), new[] { "# etw-standin" }.Concat(events));
        }

        private static async Task<JObject> ConvertAsync(TestHost host, string folder)
        {
            // The folder is sent as SnifferEtlFolderName in a JSON object; the HTTP status must be
            // 200 even when the conversion itself fails.
            var (status, text) = await host.PostAsync("PcapService", "ConvertAllEtlFilesToPcap", new JObject { ["SnifferEtlFolderName"] = folder }.ToString());
            Assert.True(status == HttpStatusCode.OK, text);
            return JObject.Parse(text);
        }

        [Fact]
        public async Task EachVersionBecomesAPcapOfItsLinkType()
        {
            using var host = TestHost.StartShipped();
            var folder = Path.Combine(host.UploadFolder, "sniffer");
            WriteEtl(folder, "bare.etl", $"{Sniffer} 1 0 2024-01-01T00:00:01.5Z {Frame}", $"{Sniffer} 1 0 2024-01-01T00:00:02Z {Frame}");
            WriteEtl(folder, "radiotap.etl", $"{Sniffer} 1 1 2024-01-01T00:00:03Z {RadioTap}{Frame}");

            var answer = await ConvertAsync(host, folder);

            Assert.Equal("Successfully converted all etl files to pcap.", answer["CallResult"]["Message"]);
            var bare = File.ReadAllBytes(Path.Combine(folder, "bare.pcap"));
            // The pcap global header is 24 bytes, with the magic at offset 0 and the link type at
            // offset 20; 105 is the standard 802.11 link type, used for events whose third field
            // is 0.
            Assert.Equal((0xA1B2C3D4u, 105u), (BitConverter.ToUInt32(bare, 0), BitConverter.ToUInt32(bare, 20)));
            // Two records, each a 16-byte record header plus the frame's 24 bytes (48 hex digits /
            // 2), give 24 + 2 * 40 = 104 bytes.
            Assert.Equal(24 + 2 * (16 + Frame.Length / 2), bare.Length);
            // The first record's seconds are the Unix time of the first event's timestamp, and its
            // .5 second becomes 500000 microseconds.
            Assert.Equal((1704067201u, 500000u), (BitConverter.ToUInt32(bare, 24), BitConverter.ToUInt32(bare, 28)));
            var radioTap = File.ReadAllBytes(Path.Combine(folder, "radiotap.pcap"));
            // An event whose third field is 1 gives link type 127, IEEE 802.11 with radiotap.
            Assert.Equal(127u, BitConverter.ToUInt32(radioTap, 20));
            // Packet data starts at 40 (24-byte file header + 16-byte record header) and holds the
            // radiotap and frame bytes unchanged.
            Assert.Equal(Convert.FromHexString(RadioTap + Frame), radioTap[40..]);
        }

        [Fact]
        public async Task FilesWithoutSnifferEventsOrWithMixedVersionsAreSkipped()
        {
            using var host = TestHost.StartShipped();
            var folder = Path.Combine(host.UploadFolder, "sniffer");
            WriteEtl(folder, "good.etl", $"{Sniffer} 1 0 2024-01-01T00:00:01Z {Frame}");
            // Both lines carry the sniffer id, but their third fields differ, so the file mixes
            // versions.
            WriteEtl(folder, "mixed.etl", $"{Sniffer} 1 0 2024-01-01T00:00:01Z {Frame}", $"{Sniffer} 1 1 2024-01-01T00:00:02Z {RadioTap}{Frame}");
            // Only a different provider id appears here, so the file has no sniffer events.
            WriteEtl(folder, "other.etl", $"0f8fad53-d9cb-469f-a165-01467728950e 1 0 2024-01-01T00:00:01Z {Frame}");

            var answer = await ConvertAsync(host, folder);

            // Only good.etl is converted, and the message says "file" in the singular for a count
            // of one.
            Assert.Equal("Successfully converted 1 etl file to pcap.", answer["CallResult"]["Message"]);
            Assert.Equal(new[] { Path.Combine(folder, "good.pcap") }, answer["ParsedFiles"].ToObject<string[]>());
            Assert.Single(Directory.GetFiles(folder, "*.pcap"));
        }

        [Fact]
        public async Task AFolderWithoutEtlFilesOrNoFolderFails()
        {
            using var host = TestHost.StartShipped();
            var folder = Path.Combine(host.UploadFolder, "empty");

            // The folder does not exist yet; it is created only after this first call.
            Assert.Equal(folder + " is not a directory or does not exits.", (await ConvertAsync(host, folder))["CallResult"]["Message"]);
            Directory.CreateDirectory(folder);
            var answer = await ConvertAsync(host, folder);
            // An existing folder with no .etl files gives Result false.
            Assert.False((bool)answer["CallResult"]["Result"]);
            Assert.Equal(folder + " does not contains any etl files.", answer["CallResult"]["Message"]);
        }
    }
}
