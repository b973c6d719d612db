namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// set of parameters special memory and peripheral device region type
    /// </summary>
    public class FwTlvTypeDbgRegionSpecialDeviceAddress
    {
        public ushort SpecialAddrType { get; internal set; }
        public ushort SpecialStructVersion { get; internal set; }
        public uint BaseAddress { get; internal set; }
        public uint SizeInBytes { get; internal set; }
        public uint AddressOffset { get; internal set; }
    }
}
