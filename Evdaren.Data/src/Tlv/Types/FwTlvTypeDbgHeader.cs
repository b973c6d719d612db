namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// headder for different dbg tlv
    /// </summary>
    public class FwTlvTypeDbgHeader
    {
        public uint TlvDataVersion { get; internal set; }
        public uint Domain { get; internal set; }

    }
}
