using System;
using System.Buffers.Binary;

namespace Prinerel.Data.WiFi.Sar
{
    /// <summary>
    /// The power sensor's current SAR configuration, read from the driver's buffer
    /// (SarOidDefs.SarConfigurationSensorOidBufferVer1Size bytes, little-endian): uint sensor type,
    /// uint sub type, then the sensor info.
    /// </summary>
    public class SarConfigurationSensorOidBufferVer1
    {
        public SarConfigurationSensorOidBufferVer1(byte[] data)
        {
            PowerSensorType = (PowerSensorType)BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(0));
            PowerSensorSubType = (PowerSensorSubType)BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(sizeof(uint)));
            SensorInfo = new SarConfigSensorInfo(PowerSensorType, data, 2 * sizeof(uint));
        }

        public PowerSensorType PowerSensorType { get; }

        public PowerSensorSubType PowerSensorSubType { get; }

        public SarConfigSensorInfo SensorInfo { get; }
    }
}
