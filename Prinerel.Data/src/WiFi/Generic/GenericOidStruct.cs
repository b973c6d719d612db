namespace Prinerel.Data.WiFi.Generic
{
    /// <summary>
    /// Request and response of a driver OID that carries a versioned data buffer: the caller
    /// allocates OidData with OidSize bytes, the driver writes the version, the size and the data
    /// into the same instance.
    /// </summary>
    public class GenericOidStruct
    {
        public uint OidVersion { get; set; }

        public uint OidSize { get; set; }

        public byte[] OidData { get; set; }
    }
}
