namespace Prinerel.Data.WiFi.Sar
{
    /// <summary>
    /// Sensor info of an extended sensor: chain A's bands, then chain B's.
    /// </summary>
    public class SarConfigSensorExtended
    {
        internal SarConfigSensorExtended(byte[] data, int offset)
        {
            ChainABand = new ChainBandsData(data, offset);
            ChainBBand = new ChainBandsData(data, offset + ChainBandsData.Size);
        }

        public ChainBandsData ChainABand { get; }

        public ChainBandsData ChainBBand { get; }
    }
}
