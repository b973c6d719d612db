/*
 * Decodes a scan-capabilities TLV value of thirteen unsigned 32-bit limits stored back to back
 * from offset 0, 52 bytes in all. The constructor adds 4 to an offset after each field and reads a
 * field only when its four bytes fit. A short value therefore fills the first properties and
 * leaves the rest at 0, and bytes past offset 52 are ignored.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeGscanCapabilties), FwTlvStructName("FW_TLV_GSCAN_CAPABILTIES_S")]
    public class FwTlvTypeScanCapabilities : FwTlvTypeBase
    {
        /// <summary>
        /// Offsets are fixed by position, not by what was read: a skipped field still moves the
        /// offset on, so once one field is skipped no later field can fit either.
        /// </summary>
        internal FwTlvTypeScanCapabilities(byte[] byteArray)
        {
            var offset = 0;

            if (byteArray.Length >= offset + 4)
            {
                this.MaxScanCacheSize = BitConverter.ToUInt32(byteArray, offset);
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.MaxScanBuckets = BitConverter.ToUInt32(byteArray, offset);
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.MaxApCachePerScan = BitConverter.ToUInt32(byteArray, offset);
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.MaxRssiSampleSize = BitConverter.ToUInt32(byteArray, offset);
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.MaxScanReportingThreshold = BitConverter.ToUInt32(byteArray, offset);
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.MaxHotlistAps = BitConverter.ToUInt32(byteArray, offset);
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.MaxSignificantWifiChangeAps = BitConverter.ToUInt32(byteArray, offset);
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.MaxBssidHistoryEntries = BitConverter.ToUInt32(byteArray, offset);
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.MaxHotlistSsids = BitConverter.ToUInt32(byteArray, offset);
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.MaxEpnoNetworks = BitConverter.ToUInt32(byteArray, offset);
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.MaxEpnoNetworksBySsid = BitConverter.ToUInt32(byteArray, offset);
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.MaxWhiteListedSsids = BitConverter.ToUInt32(byteArray, offset);
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.MaxBlackListedSsids = BitConverter.ToUInt32(byteArray, offset);
            }
        }

        public uint MaxScanCacheSize { get; }
        public uint MaxScanBuckets { get; }
        public uint MaxApCachePerScan { get; }
        /// <summary>
        /// MaxRssiSampleSize is at offset 12 and MaxScanReportingThreshold at 16.
        /// </summary>
        public uint MaxRssiSampleSize { get; }
        public uint MaxScanReportingThreshold { get; }
        public uint MaxHotlistAps { get; }
        /// <summary>
        /// MaxSignificantWifiChangeAps is read from offset 24, so it needs a value of at least 28
        /// bytes.
        /// </summary>
        public uint MaxSignificantWifiChangeAps { get; }
        public uint MaxBssidHistoryEntries { get; }
        public uint MaxHotlistSsids { get; }
        /// <summary>
        /// MaxEpnoNetworks sits at offset 36 and MaxEpnoNetworksBySsid at 40; a 40-byte value sets
        /// the first but not the second.
        /// </summary>
        public uint MaxEpnoNetworks { get; }
        public uint MaxEpnoNetworksBySsid { get; }
        public uint MaxWhiteListedSsids { get; }
        /// <summary>
        /// MaxBlackListedSsids, the last field, is read from offset 48 and is set only for values
        /// of 52 bytes or more.
        /// </summary>
        public uint MaxBlackListedSsids { get; }
    }
}
