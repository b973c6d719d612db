using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Evdaren.Data.Defs;
using Evdaren.Data.Tlv.Parser;
using Evdaren.Data.Tlv.Types;
using Newtonsoft.Json.Linq;
using WtfBox.Net.Tests.Host;
using Xunit;
using static WtfBox.Net.Tests.EvdarenDb.DebugTlvs;

namespace WtfBox.Net.Tests.EvdarenDb
{
    /// <summary>
    /// The evdaren data base jobs of 003, called through the gateway of the host started with the
    /// program's shipped plug-in configuration; the driver's TLV data is the stand-in's FF400225.bin.
    /// </summary>
    [Collection("Host")]
    public class EvdarenDbJobTests
    {
        private const string ImageService = "EvdarenDataBaseBuilderFromImage";

        /// <summary>88-byte prefix, then presets Enif and Vega sharing region 1 and the trigger.</summary>
        private static readonly byte[] Image = Concat(new byte[88],
            Info(0x00010000, "Enif"), Info(0x00020000, "Vega"),
            Region(0, 1, FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeTlv, "fw tlv", 1, 0, 0, 0),
            Region(0x00020000, 2, FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDramBuffer, "dram", 4, 0, 0, 0),
            Trigger(0, 1, 1UL << 1 | 1UL << 2),
            Command(0x00010000, 0x10), Command(0x00020000, 0x20));

        private static async Task<JToken> CallAsync(TestHost host, string service, string endPointUrl, string body = "")
        {
            var (status, text) = await host.PostAsync(service, endPointUrl, body);
            Assert.True(status == HttpStatusCode.OK, text);
            return JToken.Parse(text);
        }

        private static TestHost StartWithImage() =>
            TestHost.StartShipped(standInFolder => File.WriteAllBytes(Path.Combine(standInFolder, "FF400225.bin"), Image));

        [Fact]
        public async Task PresetsOfTheRunningImageAreReadFromTheDriverUntilTheDeviceIsInitialized()
        {
            using var host = StartWithImage();

            Assert.Equal(new[] { "Enif", "Vega" }, (await CallAsync(host, ImageService, "GetAllPresetNamesFromRunningImage"))["Data"].ToObject<string[]>());
            var vega = (await CallAsync(host, ImageService, "GetEvdarenDbByPresetImage", "\"Vega\""))["DbData"];
            Assert.Equal(new[] { 1, 2 }, vega["regions"].Select(region => (int)region["regionId"]));
            Assert.Equal(new[] { 1, 2 }, vega["regionTriggers"].Select(map => (int)map["regionId"]));
            var commands = (await CallAsync(host, ImageService, "GetEvdarenDbCommandsByPresetImage", "Enif"))["Commands"];
            Assert.Equal(("10", 0), ((string)commands.Single()["id"], (int)commands.Single()["domain"]));

            File.WriteAllBytes(Path.Combine(host.StandInFolder, "FF400225.bin"), Concat(new byte[88], Info(0x00040000, "Rigel")));
            Assert.Equal("Enif", (string)(await CallAsync(host, ImageService, "GetAllPresetNamesFromRunningImage"))["Data"][0]);
            await CallAsync(host, "publish", "/device/init", "{}");
            Assert.Equal("Rigel", (string)(await CallAsync(host, ImageService, "GetAllPresetNamesFromRunningImage"))["Data"].Single());
        }

        [Fact]
        public async Task DefaultRegionsComeFromTheImageElseFromTheShippedFile()
        {
            using var host = StartWithImage();

            Assert.Equal(new[] { "fw tlv", "dram" }, (await CallAsync(host, ImageService, "GetAllDefaultRegions")).Select(region => (string)region["name"]));

            File.Delete(Path.Combine(host.StandInFolder, "FF400225.bin"));
            await CallAsync(host, "publish", "/device/init", "{}");
            var shipped = JArray.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Regions", "DefaultRegions.json")));
            Assert.True(JToken.DeepEquals(shipped, await CallAsync(host, ImageService, "GetAllDefaultRegions")));
            var names = await CallAsync(host, ImageService, "GetAllPresetNamesFromRunningImage");
            Assert.Equal((false, "Failed to send TlvSizeOid, result = 2, Result = 0."), ((bool)names["Result"], (string)names["Message"]));
        }

        [Fact]
        public async Task DataBaseBuiltFromATlvFileWithTheImageRegionsIsSavedToTheHtmlRoot()
        {
            using var host = StartWithImage();
            var tempFolder = Path.Combine(Path.GetPathRoot(AppContext.BaseDirectory), "OSData/SystemData/Temp/PRINEREL2G/Temp");
            var tlvFile = Path.Combine(Directory.CreateDirectory(tempFolder).FullName, $"test-{Guid.NewGuid():N}.bin");
            File.WriteAllBytes(tlvFile, Concat(Info(0, "mine"),
                Region(0, 52, FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDeviceMemory, "periphery", 0x100, 0, 0xA0000000, 0xA0001000),
                Trigger(0, 1, 1UL << 1 | 1UL << 52)));

            var built = await CallAsync(host, "EvdarenDataBaseService", "BuildEvdarenDataBaseFromFile", $"{{\"TlvFileName\":\"{Path.GetFileName(tlvFile)}\"}}");
            File.Delete(tlvFile);
            Assert.Equal(new[] { 52, 1, 2 }, built["DbData"]["regions"].Select(region => (int)region["regionId"]));
            Assert.Equal(new[] { 52, 1 }, built["DbData"]["regionTriggers"].Select(map => (int)map["regionId"]));
            var missing = await CallAsync(host, "EvdarenDataBaseService", "BuildEvdarenDataBaseFromFile", $"{{\"TlvFileName\":\"{Path.GetFileName(tlvFile)}\"}}");
            Assert.False((bool)missing["CallResult"]["Result"]);

            var saved = await CallAsync(host, "EvdarenDataBaseService", "SaveEvdarenDataBaseToFile",
                new JObject { ["FileName"] = "mine", ["FileExtension"] = "bin", ["EvdarenDb"] = built["DbData"] }.ToString());
            Assert.Equal(Path.Combine(host.HtmlRoot, "evdaren", "mine.bin"), (string)saved["FilePath"]);
            var records = TlvDataParser.CreateNew().GetAllTlvStructs(File.ReadAllBytes((string)saved["FilePath"])).ToList();
            Assert.Equal(("mine", 1u), (records.OfType<FwTlvTypeDbgInfo>().Single().DebugConfigName, records.OfType<FwTlvTypeDbgInfo>().Single().ImageType));
            Assert.Equal((52u, 1u << 1), (records.OfType<FwTlvTypeDbgRegion>().Single().RegionId, records.OfType<FwTlvTypeDbgTrigger>().Single().RegionsListMask1));
            Assert.Equal(1u << 20, records.OfType<FwTlvTypeDbgTrigger>().Single().RegionsListMask2);
            Assert.Equal(2, (int)(await CallAsync(host, "publish", "another_day", "{}"))["subscribers"]);
        }
    }
}
