namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// set of parameters for device FIFO
    /// <see cref="FwTlvTypeDbgRegionConfig"/>
    /// </summary>
    public class FwTlvTypeDbgRegionFifos
    {
        public uint SkipFifoDataExtraction { get; internal  set; }
        public uint AddressOffset { get; internal  set; }
        public uint[] Addresses { get; internal  set; }
        public uint[] FifoIds { get; }=new uint[2];

    }
}
