namespace Etw.Core.Api.WiFi.Data.PcapData
{
    /// <summary>
    /// Provide pcap header data.
    /// </summary>
    public struct PcapWiFiHeader
    {
        /// <summary>
        /// Magic number.
        /// </summary>
        public uint MagicNumber;

        /// <summary>
        /// Version major.
        /// </summary>
        public ushort VersionMajor;

        /// <summary>
        /// Version minor.
        /// </summary>
        public ushort VersionMinor;

        /// <summary>
        /// This zone.
        /// </summary>
        public int ThisZone;

        /// <summary>
        /// Sig figs.
        /// </summary>
        public int SigFigs;

        /// <summary>
        /// Snaplen.
        /// </summary>
        public int Snaplen;

        /// <summary>
        /// Network.
        /// </summary>
        public uint Network;
    }
}
