using System.Runtime.InteropServices;

namespace Prinerel.Data.WiFi.Sar
{
    /// <summary>
    /// The firmware's SAR configuration as the driver lays it out.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class SarConfigurationFwOidBufferVer1
    {
        /// <summary>
        /// Non-zero when the firmware applies SAR limits.
        /// </summary>
        public uint SarEnabled { get; set; }
    }
}
