// Stand-in for the Wi-Fi driver access layer's device information service: instead of the device,
// the hardware ids are read from hwinfo.json in the stand-in folder, e.g.
// {"mac":{"id":"0x2F0","step":"0x1"},"phy":{"id":"0x10","step":"0x0"}} (hex text); a part that is
// missing there is reported as not valid.
using System;
using System.IO;
using System.Text.Json;
using WiFi.Core.Api.Service.Info;
using WiFi.Core.StandIn;

namespace WiFi.Core.Imp.Service.Info
{
    public class WiFiInfoService : IWiFiInfoService
    {
        private WiFiInfoService()
        {
        }

        public static IWiFiInfoService CreateNew()
        {
            return new WiFiInfoService();
        }

        public ((uint Id, uint Step, bool IsValid) MacInfo, (uint Id, uint Step, bool IsValid) PhyInfo) GetHwInfo()
        {
            using JsonDocument hwInfo = JsonDocument.Parse(File.ReadAllText(StandInFiles.GetPath("hwinfo.json")));
            return (ReadPart(hwInfo.RootElement, "mac"), ReadPart(hwInfo.RootElement, "phy"));
        }

        private static (uint Id, uint Step, bool IsValid) ReadPart(JsonElement hwInfo, string part)
        {
            if (!hwInfo.TryGetProperty(part, out JsonElement ids))
                return (0, 0, false);

            return (Convert.ToUInt32(ids.GetProperty("id").GetString(), 16), Convert.ToUInt32(ids.GetProperty("step").GetString(), 16), true);
        }

        public void Dispose()
        {
        }
    }
}
