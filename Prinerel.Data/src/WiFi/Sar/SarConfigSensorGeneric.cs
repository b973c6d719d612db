namespace Prinerel.Data.WiFi.Sar
{
    /// <summary>
    /// Sensor info of a generic sensor: chain A's bands, chain B's bands, then the set each chain
    /// uses.
    /// </summary>
    public class SarConfigSensorGeneric
    {
        internal const int Size = 2 * ChainBandsData.Size + GenericSensorChainInfo.Size;

        internal SarConfigSensorGeneric(byte[] data, int offset)
        {
            ChainABand = new ChainBandsData(data, offset);
            ChainBBand = new ChainBandsData(data, offset + ChainBandsData.Size);
            GenericSensorChainInfo = new GenericSensorChainInfo(data, offset + 2 * ChainBandsData.Size);
        }

        public ChainBandsData ChainABand { get; }

        public ChainBandsData ChainBBand { get; }

        public GenericSensorChainInfo GenericSensorChainInfo { get; }
    }
}
