/*
 * Holds four 32-bit values for an error-table region. Only code in this assembly assigns them,
 * through internal setters.
 */
namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// set of parameters ErrorTableAddress
    /// </summary>
    public class FwTlvTypeDbgRegionErrorTableInternal
    {
        public uint StructVersion { get; internal set; }
        public uint BaseAddress { get; internal set; }
        public uint SizeInBytes { get; internal set; }
        public uint AddressOffset { get; internal set; }
    }
}
