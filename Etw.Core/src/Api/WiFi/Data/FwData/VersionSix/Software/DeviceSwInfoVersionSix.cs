/*
 * Tags the software info parser from the VersionFour namespace with a version six event type and
 * parses the payload exactly as its base does.
 */
namespace Etw.Core.Api.WiFi.Data.FwData.VersionSix.Software
{
    using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
    using Etw.Core.Api.WiFi.Data.FwData.VersionFour.Software;

    [EventType(11, 6)]
    public class DeviceSwInfoVersionSix : DumpDeviceSwInfo
    {
        internal DeviceSwInfoVersionSix(byte[] arr) : base(arr)
        {
        }
    }
}
