// Stand-in for the Wi-Fi driver access layer's Linux driver service interface
// (WiFi.Core.Api.Service.Linux).
using System;

namespace WiFi.Core.Api.Service.Linux
{
    /// <summary>
    /// Dump and debug data of the Wi-Fi driver on Linux.
    /// </summary>
    public interface ILinuxWiFiDriverService : IDisposable
    {
        /// <summary>
        /// Makes a firmware dump; returns the path of the dump file, or "" when no dump was made.
        /// </summary>
        string Dump();

        /// <summary>
        /// The driver's debug TLV blob (a prefix, then the TLV stream).
        /// </summary>
        byte[] GetTlvs();
    }
}
