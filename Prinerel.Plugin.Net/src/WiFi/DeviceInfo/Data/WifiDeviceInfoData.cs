/*
 * Result payload of GetWiFiDeviceInfoData: the names found for the Wi-Fi adapter's MAC and PHY.
 */
using Newtonsoft.Json;

namespace Prinerel.Plugin.Net.WiFi.DeviceInfo.Data
{
    internal class WifiDeviceInfoData
    {
        [JsonProperty]
        internal string MacName { get; set; } = null;
        [JsonProperty]
        internal string PhyName { get; set; } = null;
    }
}
