// Stand-in for the Wi-Fi driver access layer's Linux driver service: instead of the driver, a dump
// is a fresh copy of the device's dump data fw_dump.bin in the stand-in folder, and the debug TLV
// blob is FF400225.bin there (the file the OID stand-in answers the TLV data OID from).
using System;
using System.IO;
using WiFi.Core.Api.Service.Linux;
using WiFi.Core.StandIn;

namespace WiFi.Core.Imp.Service.Linux.Driver
{
    public class LinuxWiFiDriverService : ILinuxWiFiDriverService
    {
        private const string DumpDataFile = "fw_dump.bin";
        private const string TlvFile = "FF400225.bin";

        /// <summary>
        /// Copies fw_dump.bin to a new file fw_dump_&lt;time&gt;.bin beside it; "" when there is no
        /// dump data.
        /// </summary>
        public string Dump()
        {
            string dumpData = StandInFiles.GetPath(DumpDataFile);
            if (!File.Exists(dumpData))
                return "";

            string dumpFile = StandInFiles.GetPath($"fw_dump_{DateTime.Now:yyyyMMdd_HHmmss_fff}.bin");
            File.Copy(dumpData, dumpFile);
            return dumpFile;
        }

        /// <summary>
        /// Throws like the driver's read when the device has no TLV data (no file).
        /// </summary>
        public byte[] GetTlvs()
        {
            return File.ReadAllBytes(StandInFiles.GetPath(TlvFile));
        }

        public void Dispose()
        {
        }
    }
}
