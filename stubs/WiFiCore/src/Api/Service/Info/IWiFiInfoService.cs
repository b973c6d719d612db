// Stand-in for the Wi-Fi driver access layer's device information interface
// (WiFi.Core.Api.Service.Info).
using System;

namespace WiFi.Core.Api.Service.Info
{
    /// <summary>
    /// Hardware information of the Wi-Fi device.
    /// </summary>
    public interface IWiFiInfoService : IDisposable
    {
        /// <summary>
        /// The MAC's and the PHY's hardware id and step, each with whether the device reported it.
        /// </summary>
        ((uint Id, uint Step, bool IsValid) MacInfo, (uint Id, uint Step, bool IsValid) PhyInfo) GetHwInfo();
    }
}
