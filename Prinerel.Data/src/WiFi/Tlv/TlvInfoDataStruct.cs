namespace Prinerel.Data.WiFi.Tlv
{
    /// <summary>
    /// Request and response of the driver's TLV data OID: the caller allocates TlvData with the
    /// size the size OID reported, the driver fills it and writes its result (0 = OK).
    /// </summary>
    public class TlvInfoDataStruct
    {
        public byte[] TlvData { get; set; }

        public uint Result { get; set; }
    }
}
