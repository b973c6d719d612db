using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using WtfBox.Net.Tests.Host;
using Xunit;

namespace WtfBox.Net.Tests.WiFi
{
    /// <summary>
    /// The jobs of prinerel (WiFiCoreService) and DeviceInfoService, and 002's jobs through them,
    /// called through the gateway of the host started with the shipped plug-in configuration; the
    /// driver's TLV blob is the default stand-in data (presets Enif and Vega), presets.json the
    /// shipped one (P001 Enif, P002 Vega).
    /// </summary>
    [Collection("Host")]
    public class WiFiJobTests
    {
        private static async Task<JToken> CallAsync(TestHost host, string service, string endPointUrl, string body = "")
        {
            var (status, text) = await host.PostAsync(service, endPointUrl, body);
            Assert.True(status == HttpStatusCode.OK, text);
            return JToken.Parse(text);
        }

        private static TestHost StartWithTlvs(string dbJson = null) => TestHost.StartShipped(standInFolder =>
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "standin", "FF400225.bin"), Path.Combine(standInFolder, "FF400225.bin"));
            if (dbJson != null)
                File.WriteAllText(Path.Combine(standInFolder, "db.json"), dbJson);
        });

        [Fact]
        public async Task PresetsAreListedAndTheOneSetThroughTheApiIsKept()
        {
            using var host = StartWithTlvs();

            Assert.Equal("P001", (string)(await CallAsync(host, "prinerel", "get_config"))["Message"]);
            var presets = (await CallAsync(host, "prinerel", "get_presets_internal"))["Data"];
            Assert.Equal(new[] { "Enif:0", "Vega:1" }, presets.Select(preset => $"{preset["name"]}:{preset["wifi_src"]}"));
            var apiPresets = (await CallAsync(host, "ApiConfigService", "GetAllPresets"))["Data"];
            Assert.Equal(new[] { "Enif:P001", "Vega:P002" }, apiPresets.Select(preset => $"{preset["Name"]}:{preset["PresetId"]}"));

            Assert.True((bool)(await CallAsync(host, "ApiConfigService", "SetPreset", "{\"Name\":\"Vega\",\"PresetId\":\"P002\"}"))["Result"]);
            var status = await CallAsync(host, "prinerel", "commands/run_status");
            Assert.Equal((true, "Default"), ((bool)status["isOnline"], (string)status["bt_host_preset"]));
            Assert.Equal("P002", (string)(await CallAsync(host, "prinerel", "get_config"))["Message"]);
            Assert.True((bool)(await CallAsync(host, "prinerel", "isOnline"))["isOnline"]);
        }

        [Fact]
        public async Task SetPresetChecksTheRequestAndWorksWhenTheStoredPresetIsGone()
        {
            using var host = StartWithTlvs("{\"state\":{\"preset\":\"Rigel\",\"bt_host_preset\":\"H1\",\"bt_fw_preset\":\"F1\"}}");

            Assert.False((bool)(await CallAsync(host, "prinerel", "get_config"))["Result"]);
            Assert.Equal("Error set preset, preset_id cannot be empty", (string)(await CallAsync(host, "prinerel", "set_preset", "{\"preset_id\":\"\"}"))["Message"]);
            Assert.Equal("Error set bt preset, cannot find prst by id", (string)(await CallAsync(host, "prinerel", "set_preset", "{\"preset_id\":\"P009\"}"))["Message"]);
            Assert.Equal("Error set preset, wifi_src is invalid",
                (string)(await CallAsync(host, "prinerel", "set_preset", "{\"preset_id\":\"P002\",\"wifi_src\":\"1;reboot\"}"))["Message"]);

            Assert.True((bool)(await CallAsync(host, "prinerel", "set_preset", "{\"preset_id\":\"P002\"}"))["Result"]);
            Assert.Equal("H1", (string)(await CallAsync(host, "prinerel", "commands/run_status"))["bt_host_preset"]);
            Assert.Equal("P002", (string)(await CallAsync(host, "prinerel", "get_config"))["Message"]);
        }

        [Fact]
        public async Task DumpsAreCollectedListedAndCleared()
        {
            using var host = TestHost.StartShipped(standInFolder => File.WriteAllText(Path.Combine(standInFolder, "fw_dump.bin"), "memory"));
            var prinerel2g = Directory.CreateDirectory(Path.Combine(host.LogFolder, "prinerel2g")).FullName;
            File.WriteAllText(Path.Combine(prinerel2g, "prinerel2g.log"), "driver log");

            Assert.True((bool)(await CallAsync(host, "prinerel", "commands/dump"))["Result"]);
            var collected = WaitForFile(Path.Combine(prinerel2g, "log"), "bt_trace.log");
            Assert.Equal("driver log", File.ReadAllText(Path.Combine(collected, "prinerel2g.log")));
            Assert.Equal("memory", File.ReadAllText(Directory.GetFiles(collected, "fw_dump_*").Single()));
            var listed = await CallAsync(host, "ApiClientService", "GetCollectedDebugDataDirectories");
            Assert.Equal(Path.GetFileName(collected), (string)listed["Data"].Single());

            Assert.True((bool)(await CallAsync(host, "prinerel", "commands/dump_no_collect"))["Result"]);
            var dumped = WaitForFile(Path.Combine(prinerel2g, "dump"), "fw_dump_*");
            Assert.Equal("memory", File.ReadAllText(Directory.GetFiles(dumped).Single()));

            Assert.Equal("done", (string)(await CallAsync(host, "ApiClientService", "ClearCollectedDebugDataDirectories"))["Data"]);
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(prinerel2g, "dump")));
            Assert.Empty((await CallAsync(host, "ApiClientService", "GetCollectedDebugDataDirectories"))["Data"]);
        }

        [Fact]
        public async Task DeviceNamesComeFromTheHardwareIds()
        {
            using var host = TestHost.StartShipped(standInFolder =>
            {
                File.WriteAllText(Path.Combine(standInFolder, "nic_names.json"), "{\"hw\":{\"0x2F0\":\"Blazar\"},\"rf\":{\"0x10\":\"Quasar\"}}");
                File.WriteAllText(Path.Combine(standInFolder, "hwinfo.json"), "{\"mac\":{\"id\":\"0x2F0\",\"step\":\"0x1\"},\"phy\":{\"id\":\"0x10\",\"step\":\"0x0\"}}");
                File.WriteAllText(Path.Combine(standInFolder, "Win32_PnPEntity.json"),
                    "[{\"Name\":\"Wi-Fi\",\"Status\":\"OK\"},{\"Name\":\"Camera\",\"Status\":\"Error\"},{\"Name\":\"Hub\"}]");
            });

            var info = await CallAsync(host, "DeviceInfoService", "GetWiFiDeviceInfoData");
            Assert.Equal(("Blazar", "Quasar"), ((string)info["Data"]["MacName"], (string)info["Data"]["PhyName"]));
            File.WriteAllText(Path.Combine(host.StandInFolder, "hwinfo.json"), "{\"mac\":{\"id\":\"0x2F0\",\"step\":\"0x1\"},\"phy\":{\"id\":\"0x99\",\"step\":\"0x0\"}}");
            var unknown = await CallAsync(host, "DeviceInfoService", "GetWiFiDeviceInfoData");
            Assert.Equal((false, "Could not locate Phy type for 0x99."), ((bool)unknown["Result"], (string)unknown["Message"]));

            Assert.Equal(new[] { "Camera" }, (await CallAsync(host, "DeviceInfoService", "GetDevicesWithYB")).ToObject<string[]>());
        }

        /// <summary>
        /// The one folder under parent that holds a file matching pattern, once it is there.
        /// </summary>
        private static string WaitForFile(string parent, string pattern)
        {
            for (int tries = 0; tries < 100; tries++, Thread.Sleep(100))
            {
                var found = Directory.Exists(parent) ? Directory.GetFiles(parent, pattern, SearchOption.AllDirectories) : Array.Empty<string>();
                if (found.Length > 0)
                    return Path.GetDirectoryName(found.Single());
            }

            throw new TimeoutException($"No {pattern} under {parent}.");
        }
    }
}
