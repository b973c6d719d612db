using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WtfBox.Net.Tests.Host;
using Xunit;

namespace WtfBox.Net.Tests.Diagnostics
{
    /// <summary>
    /// The SAR jobs of 003's WiFiDiagnosticsService, called through the gateway of the host started
    /// with the program's shipped plug-in configuration; the driver's answers are the stand-in's
    /// FF400226.bin (firmware) and FF400227.bin (sensor).
    /// </summary>
    [Collection("Host")]
    public class WiFiDiagnosticsJobTests
    {
        private const string Service = "WiFiDiagnosticsService";
        private const uint Bad = uint.MaxValue;

        /// <summary>A driver answer: OidVersion 1, OidSize, then the values as the data.</summary>
        private static void WriteOid(string standInFolder, string fileName, params uint[] data) =>
            File.WriteAllBytes(Path.Combine(standInFolder, fileName),
                new uint[] { 1, (uint)data.Length * 4 }.Concat(data).SelectMany(BitConverter.GetBytes).ToArray());

        /// <summary>Sensor type, sub type, chain A's five bands, chain B's, set indexes A and B.</summary>
        private static void WriteSensor(string standInFolder, uint type, uint bandA5_8) =>
            WriteOid(standInFolder, "FF400227.bin", type, 2, 10, 11, 12, 13, bandA5_8, 20, Bad, 22, 23, 24, 3, 4);

        private static async Task<JObject> CallAsync(TestHost host, string endPointUrl)
        {
            var (status, text) = await host.PostAsync(Service, endPointUrl, "");
            Assert.True(status == HttpStatusCode.OK, text);
            return JObject.Parse(text);
        }

        [Fact]
        public async Task SarDataHasBothChainsWithoutBadBandsAndSetIndexesOnlyForAGenericSensor()
        {
            using var host = TestHost.StartShipped(standInFolder => WriteSensor(standInFolder, 1, 14));

            var data = (await CallAsync(host, "GetSarData"))["Data"];
            Assert.Equal(("GENERIC", "MOTION"), ((string)data["SensorType"], (string)data["SensorSubType"]));
            Assert.Equal(new[] { ("Chain A", 3), ("Chain B", 4) }, data["Chains"].Select(chain => ((string)chain["ChainName"], (int)chain["SarTableIndex"])));
            Assert.Equal("{\"2.4GHz\":\"10\",\"5.2GHz\":\"11\",\"5.3GHz\":\"12\",\"5.5GHz\":\"13\",\"5.8GHz\":\"14\"}", data["Chains"][0]["SarTableData"].ToString(Formatting.None));
            Assert.Equal(new[] { "2.4GHz", "5.3GHz", "5.5GHz", "5.8GHz" }, ((JObject)data["Chains"][1]["SarTableData"]).Properties().Select(band => band.Name));

            WriteSensor(host.StandInFolder, 2, Bad);
            data = (await CallAsync(host, "GetSarData"))["Data"];
            Assert.Equal(new[] { 0, 0 }, data["Chains"].Select(chain => (int)chain["SarTableIndex"]));
            Assert.Equal(4, ((JObject)data["Chains"][0]["SarTableData"]).Count);
            WriteSensor(host.StandInFolder, 0, 14);
            Assert.Empty((await CallAsync(host, "GetSarData"))["Data"]["Chains"]);

            File.Delete(Path.Combine(host.StandInFolder, "FF400227.bin"));
            var failed = await CallAsync(host, "GetSarData");
            Assert.Equal((false, "Failed to send WiFiSarConfigSensorDynamicOid, Error code 2."), ((bool)failed["Result"], (string)failed["Message"]));
            Assert.Equal(JTokenType.Null, failed["Data"].Type);
        }

        [Fact]
        public async Task FormattedSarDataNeedsTheFirmwareAnswerFirst()
        {
            using var host = TestHost.StartShipped(standInFolder =>
            {
                WriteOid(standInFolder, "FF400226.bin", 0);
                WriteSensor(standInFolder, 1, Bad);
            });

            var formatted = await CallAsync(host, "GetSarDataFormatted");
            Assert.True((bool)formatted["Result"]);
            Assert.Equal("SAR: disabled\nPower sensor: Generic, sub type: Motion\n"
                + "Chain A, set 3: 2.4GHz 10, 5.2GHz 11, 5.3GHz 12, 5.5GHz 13\n"
                + "Chain B, set 4: 2.4GHz 20, 5.3GHz 22, 5.5GHz 23, 5.8GHz 24\n", (string)formatted["Message"]);

            File.Delete(Path.Combine(host.StandInFolder, "FF400227.bin"));
            Assert.Equal("Failed to send WiFiSarConfigSensorDynamicOid, Error code 2.", (string)(await CallAsync(host, "GetSarDataFormatted"))["Message"]);
            File.Delete(Path.Combine(host.StandInFolder, "FF400226.bin"));
            formatted = await CallAsync(host, "GetSarDataFormatted");
            Assert.Equal((false, "Failed to send WiFiSarConfigFwOid, Error code 2."), ((bool)formatted["Result"], (string)formatted["Message"]));
        }
    }
}
