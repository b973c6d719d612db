namespace Etw.Core.Api.WiFi.Data.PcapData
{
    /// <summary>
    /// Pcap definitions.
    /// </summary>
    public class PcapDefs
    {
        /// <summary>
        /// Pcap sniffer GUID.
        /// </summary>
        public const string PcapSnifferGuid = "2EBAB96C-DFEC-454C-84E9-00CAD4D35B0D";

        /// <summary>
        /// pcap file Magic number.
        /// </summary>
        public const uint PcapFileMagicNumber = 0xA1B2C3D4;

        /// <summary>
        /// Ieee802.11 header link type.
        /// </summary>
        public const uint LinkTypeIeee80211 = 105;

        /// <summary>
        /// Ieee802.11 with radio tap header link type.
        /// </summary>
        public const uint LinkTypeIeee80211RadioTap = 127;

        /// <summary>
        /// Ticket header size.
        /// </summary>
        public const int TktHeaderSize = 16;

        /// <summary>
        /// Radio header size.
        /// </summary>
        public const int RadioTapHdrSize = 16;

        /// <summary>
        /// Radio tap size.
        /// </summary>
        public const int RadioTapSize = 4;

        /// <summary>
        /// Raw packet size.
        /// </summary>
        public const int RawPacketSize = 4;
    }
}
