/*
 * Exposes two hardware endpoints. One reads the Wi-Fi adapter's MAC and PHY identifiers from an
 * IWiFiInfoService and turns them into names through an INicIdentifier, which is created on the
 * first request. The other lists Plug and Play devices whose WMI status does not contain "OK". The
 * class disposes the info service in Dispose; the service context from OnServiceBind is used only
 * to log errors.
 */
using System;
using System.Collections.Generic;
using System.Management;
using NicIdentification.Api;
using NicIdentification.Imp;
using WiFi.Core.Api.Service.Info;
using WiFi.Core.Imp.Service.Info;
using Prinerel.Data.Message.Generic;
using Prinerel.Plugin.Net.WiFi.DeviceInfo.Data;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;
using WtfPlugin.Net.Api.Service.Proxy;

namespace Prinerel.Plugin.Net.WiFi.DeviceInfo
{
    [ServiceBinding("DeviceInfoService")]
    internal class DeviceInfoService : IWtfService
    {
        internal DeviceInfoService() : this(WiFiInfoService.CreateNew(), new Lazy<INicIdentifier>(NicIdentifier.CreateNewNicIdentifier))
        { }

        internal DeviceInfoService(IWiFiInfoService wifiInfoService) : this(wifiInfoService, new Lazy<INicIdentifier>(NicIdentifier.CreateNewNicIdentifier))
        { }

        internal DeviceInfoService(IWiFiInfoService wifiInfoService, Lazy<INicIdentifier> lazyNicIdentifier)
        {
            m_WiFiInfoService = wifiInfoService;
            // Lazy defers creating the NIC identifier until the first GetWiFiDeviceInfoData call.
            m_LazyNicIdentifier = lazyNicIdentifier;
        }

        public void Dispose()
        {
            // The empty using block disposes m_WiFiInfoService, and does nothing when it is null.
            using (m_WiFiInfoService) { }
        }

        public void OnServiceBind(IServiceContext serviceContext)
        {
            m_ServiceContext = serviceContext;
        }
        [ServiceEndPointUrl("GetWiFiDeviceInfoData")]
        internal OperationReturnDataGeneric<WifiDeviceInfoData> GetWiFiDeviceInfoData()
        {
            try
            {
                var hw = m_WiFiInfoService.GetHwInfo();
                // Each tuple gives an id and a validity flag that are passed on to the name
                // lookup; the middle element is not used.
                var (macId, _, macIdValid) = hw.MacInfo;
                var (phyId, _, phyIdValid) = hw.PhyInfo;
                var nicIdentifier = m_LazyNicIdentifier.Value;
                // Both names are looked up before either is checked, and a missing MAC name is
                // reported ahead of a missing PHY name.
                var macType = nicIdentifier.FindHwName(macId, macIdValid);
                var phyType = nicIdentifier.FindRfName(phyId, phyIdValid);

                // An id of 255 with no name found yields "Could not locate Mac type for 0xFF.".
                if (string.IsNullOrEmpty(macType))
                {
                    return new OperationReturnDataGeneric<WifiDeviceInfoData>
                    {
                        Result = false,
                        Message = $"Could not locate Mac type for 0x{macId:X}."
                    };
                }

                if (string.IsNullOrEmpty(phyType))
                {
                    return new OperationReturnDataGeneric<WifiDeviceInfoData>
                    {
                        Result = false,
                        Message = $"Could not locate Phy type for 0x{phyId:X}."
                    };
                }

                return new OperationReturnDataGeneric<WifiDeviceInfoData>
                {
                    Result = true,
                    Message = "Successfully read wifi device info",
                    Data = new WifiDeviceInfoData { MacName = macType, PhyName = phyType }
                };
            }
            catch (Exception ex)
            {
                // Any exception becomes Result false with its message. This includes a failure to
                // create the lazy identifier, which Lazy's default mode caches and rethrows on
                // later calls.
                m_ServiceContext?.Logger.Error(ex);
                return new OperationReturnDataGeneric<WifiDeviceInfoData>() { Result = false, Message = ex.Message };
            }
        }
        [ServiceEndPointUrl("GetDevicesWithYB")]
        public List<String> GetDevicesWithYB()
        {
            var yblist = new List<String> { };
            // Queries every Plug and Play entity known to WMI in root\CIMV2.
            var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity");
            foreach (var device in searcher.Get())
            {
                var name = device.Properties["Name"].Value;
                // Devices without a name are skipped, even if their status is bad.
                if (name != null)
                {
                    var status = device.Properties["Status"].Value;

                    // The match is a case-sensitive substring test: a status such as "Error" or
                    // "Degraded" is listed, a null status is not.
                    if (status != null && !status.ToString().Contains("OK"))
                    {
                        yblist.Add(name.ToString());
                    }
                }
            }
            // The list is empty when every named device reports OK.
            return yblist;
        }

        private readonly IWiFiInfoService m_WiFiInfoService;
        private readonly Lazy<INicIdentifier> m_LazyNicIdentifier;
        private IServiceContext m_ServiceContext;
    }
}
