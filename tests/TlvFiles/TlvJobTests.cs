using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Evdaren.Data.Tlv.Types.Enum;
using Newtonsoft.Json.Linq;
using WtfBox.Net.Tests.Host;
using Xunit;
using static WtfBox.Net.Tests.EvdarenDb.DebugTlvs;
using static WtfBox.Net.Tests.TlvFiles.TlvOldTreeTests;

namespace WtfBox.Net.Tests.TlvFiles
{
    /// <summary>
    /// The TLV file jobs of 003, called through the gateway of the host started with the program's
    /// shipped plug-in configuration.
    /// </summary>
    [Collection("Host")]
    public class TlvJobTests
    {
        private static async Task<JObject> CallAsync(TestHost host, string service, string endPointUrl, object body)
        {
            var (status, text) = await host.PostAsync(service, endPointUrl, JObject.FromObject(body).ToString());
            Assert.True(status == HttpStatusCode.OK, text);
            return JObject.Parse(text);
        }

        private static string WriteTlvFile(TestHost host)
        {
            var path = Path.Combine(Directory.CreateDirectory(host.UploadFolder).FullName, "debug.tlv");
            File.WriteAllBytes(path, Concat(Tlv(FwTlvTypes.FwTlvTypeSwVersion, Words(71, 2, 3)), DebugRecords()));
            return path;
        }

        [Fact]
        public async Task TlvFileConvertsToJsonRecords()
        {
            using var host = TestHost.StartShipped();

            var reply = await CallAsync(host, "TlvBinService", "ConvertTlvFileToJsonData", new { TlvFilePath = WriteTlvFile(host) });

            Assert.True((bool)reply["CallResult"]["Result"]);
            var records = reply["tlv"];
            Assert.Equal(new[] { 0x06000001, 0x07000001, 0x07000004, 0x07000002, 0x07000005, 0x07000006, 0x07000003 },
                records.Select(record => (int)record["header"]["type"]));
            Assert.Single(records[0]);
            Assert.Equal(("cfg", 65536), ((string)records[1]["debugConfigName"], (int)records[1]["dbgHeader"]["domain"]));
            Assert.Equal(7, (int)records[2]["regionConfParams"]["dramAllocationId"]);
            Assert.Equal((246, "2b00000005050200"), ((int)records[6]["cmdHeader"]["id"], (string)records[6]["hcmd"]));
        }

        [Fact]
        public async Task TlvFileBuildsTheEvdarenDataBase()
        {
            using var host = TestHost.StartShipped();

            var reply = await CallAsync(host, "EvdarenDataBaseBuilder", "BuildEvdarenDataBaseFormFile", new { TlvFilePath = WriteTlvFile(host) });

            Assert.True((bool)reply["CallResult"]["Result"]);
            var db = reply["DbData"];
            Assert.Equal(("3.0", "cfg", 5), ((string)db["version"], (string)db["info"]["name"], (int)db["info"]["tokenFlags"]["id"]));
            Assert.Equal(7, (int)Assert.Single(db["regions"])["triggers"].Single());
            Assert.Equal((string)db["commands"][0]["commandId"], (string)db["info"]["hcmdId"]);
            var missing = await CallAsync(host, "EvdarenDataBaseBuilder", "BuildEvdarenDataBaseFormFile", new { TlvFilePath = "none.tlv" });
            Assert.Equal((false, JTokenType.Null), ((bool)missing["CallResult"]["Result"], missing["DbData"].Type));
        }

        [Fact]
        public async Task TlvFileConvertsToAYamlFile()
        {
            using var host = TestHost.StartShipped();
            var yamlFile = Path.Combine(host.UploadFolder, "out.yaml");

            var reply = await CallAsync(host, "TlvYamlService", "ConvertTlvFileToYaml", new { TlvFilePath = WriteTlvFile(host), YamlDestinationFilePath = yamlFile });

            Assert.Equal((true, yamlFile), ((bool)reply["CallResult"]["Result"], (string)reply["YamlFilePath"]));
            Assert.StartsWith("- VersionMajor: 0x47\n", File.ReadAllText(yamlFile));
        }

        [Fact]
        public async Task UploadedImageIsRenamedAfterTheImageTypeOfItsDebugInfo()
        {
            // ExternalImgCheckService asks http://localhost:8082 for the upload folder.
            using var host = TestHost.StartShipped(port: 8082);
            var image = Concat("*WESTOPFORNOONE*"u8.ToArray(), Info(0, "image"));
            File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(host.UploadFolder).FullName, "my_image.bin"), image);

            var reply = await CallAsync(host, "ExternalImgCheckService", "CheckExternalImage", new { externalImage = "my_image.bin" });

            Assert.Equal((true, "umac_out_d0.bin"), ((bool)reply["CallResult"]["Result"], (string)reply["FileName"]));
            Assert.Equal(image, File.ReadAllBytes(Path.Combine(host.UploadFolder, "umac_out_d0.bin")));
        }
    }
}
