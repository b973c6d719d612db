namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// set of parameters internal buffer address
    /// </summary>
    public class FwTlvTypeDbgRegionInternalBuffer
    {
        public uint AllocationId { get; internal set; }
        public uint BaseAddress { get; internal set; }
        public uint SizeInBytes { get; internal set; }
    }
}
