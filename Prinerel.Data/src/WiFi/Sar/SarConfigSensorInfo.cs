namespace Prinerel.Data.WiFi.Sar
{
    /// <summary>
    /// The sensor info, read as the kind the sensor type names (the other stays null; both are
    /// null for any other type).
    /// </summary>
    public class SarConfigSensorInfo
    {
        internal SarConfigSensorInfo(PowerSensorType powerSensorType, byte[] data, int offset)
        {
            SarConfigSensorGeneric = powerSensorType == PowerSensorType.Generic ? new SarConfigSensorGeneric(data, offset) : null;
            SarConfigSensorExtended = powerSensorType == PowerSensorType.Extended ? new SarConfigSensorExtended(data, offset) : null;
        }

        public SarConfigSensorGeneric SarConfigSensorGeneric { get; }

        public SarConfigSensorExtended SarConfigSensorExtended { get; }
    }
}
