using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using WtfBox.Net.Tests.Host;
using Xunit;

namespace WtfBox.Net.Tests.EvdarenWizard
{
    /// <summary>
    /// The Evdaren wizard's jobs through the gateway of the host started with the shipped plug-in
    /// configuration; the channels and host-command definitions are the shipped HostCommands files,
    /// the device (Blazar, Quasar) and its TLV blob (presets Enif, with an F6 command, and Vega) the
    /// default stand-in data.
    /// </summary>
    [Collection("Host")]
    public class EvdarenWizardJobTests
    {
        private const string Service = "PrinerelEvdarenWizardService";

        private static async Task<JToken> CallAsync(TestHost host, string endPointUrl, string body = "")
        {
            var (status, text) = await host.PostAsync(Service, endPointUrl, body);
            Assert.True(status == HttpStatusCode.OK, text);
            var reply = JObject.Parse(text);
            Assert.True((bool)reply["Result"], text);
            return reply["Data"];
        }

        private static string Request(string channel, string f6Command) =>
            $"{{\"channelInfo\":{{\"name\":\"{channel}\",\"groupName\":\"Tokens\"}},\"f6Commands\":[\"{f6Command}\"],\"hwName\":\"blazar\",\"rfName\":\"quasar\"}}";

        private static TestHost StartWithDevice() => TestHost.StartShipped(standInFolder =>
        {
            foreach (var file in new[] { "FF400225.bin", "hwinfo.json", "nic_names.json" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, "standin", file), Path.Combine(standInFolder, file));
        });

        [Fact]
        public async Task ChannelInfosAreTheVisibleChannelsOfTheDevicesHardware()
        {
            using var host = StartWithDevice();

            Assert.Equal(new[] { "Mac", "Phy", "Signals" }, (await CallAsync(host, "GetChannelInfos")).Select(channel => (string)channel["name"]));
        }

        [Fact]
        public async Task ChannelsOfAPresetAreDecodedFromItsF6Commands()
        {
            using var host = StartWithDevice();

            var enif = await CallAsync(host, "GetChannelsFromPreset", "Enif");
            Assert.Equal(("blazar", "quasar", "2b00000001050100"), ((string)enif["hwName"], (string)enif["rfName"], (string)enif["f6Commands"].Single()));
            Assert.Equal(("Mac", 1, "Tokens"), ((string)enif["channelInfos"].Single()["name"], (int)enif["channelInfos"][0]["value"], (string)enif["channelInfos"][0]["groupName"]));
            var (_, rigel) = await host.PostAsync(Service, "GetChannelsFromPreset", "Rigel");
            Assert.Equal("Error getting the commands of preset Rigel.", (string)JObject.Parse(rigel)["Message"]);
        }

        [Fact]
        public async Task GroupInfosComeFromTheChannelsFile()
        {
            using var host = TestHost.StartShipped();

            var group = Assert.Single(await CallAsync(host, "GetGroupInfos"));
            Assert.Equal(("Tokens", 4), ((string)group["name"], (int)group["maxChannels"]));
        }

        [Fact]
        public async Task ChannelConfigurationIsTheFirstMatchingCommandDecodedForItsScreen()
        {
            using var host = TestHost.StartShipped();

            var mac = await CallAsync(host, "GetChannelConfiguration", Request("Mac", "2b00000001050100"));
            Assert.Equal(("default", "2b00000001050100"), ((string)mac["type"], (string)mac["data"]["command"]));
            Assert.Equal(new[] { "01", "05", "01", "00" }, mac["data"]["fields"].Take(4).Select(field => (string)field["value"]));

            var signals = (await CallAsync(host, "GetChannelConfiguration", Request("Signals", "2b000000030000000100000005000000")))["data"];
            var rx = signals["signalsGroups"].Single(group => (bool)group["selected"]);
            Assert.Equal(new[] { "rx_start", "rx_error" }, rx["signals"].Where(signal => (bool)signal["checked"]).Select(signal => (string)signal["name"]));
            Assert.Equal(new[] { "preset_config_flags", "dynamic_preset_bitmask" }, signals["extraFields"].Select(field => (string)field["name"]));
        }
    }
}
