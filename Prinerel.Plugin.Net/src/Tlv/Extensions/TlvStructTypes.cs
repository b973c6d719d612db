namespace Prinerel.Plugin.Net.Tlv.Extensions
{
    /// <summary>
    /// Type codes of the debug TLV records the evdaren data base is written as; they equal
    /// Evdaren.Data's FwTlvTypes.FwTlvTypeDbg* so that written records parse back.
    /// </summary>
    internal enum TlvStructTypes : uint
    {
        InfoType = 0x07000001,
        EvdarenBufferType = 0x07000002,
        CommandType = 0x07000003,
        RegionType = 0x07000004,
        TriggerType = 0x07000005,
        ConfigSetType = 0x07000006,
    }
}
