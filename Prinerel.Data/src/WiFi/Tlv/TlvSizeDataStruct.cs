namespace Prinerel.Data.WiFi.Tlv
{
    /// <summary>
    /// Request and response of the driver's TLV size OID: the driver writes the number of bytes
    /// to allocate for the TLV data and its own result (0 = OK) into the same instance.
    /// </summary>
    public class TlvSizeDataStruct
    {
        public uint SizeToAlloc { get; set; }

        public uint Result { get; set; }
    }
}
