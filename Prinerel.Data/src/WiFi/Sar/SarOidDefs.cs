namespace Prinerel.Data.WiFi.Sar
{
    /// <summary>
    /// The driver's SAR OIDs and the size of their data buffers.
    /// </summary>
    public static class SarOidDefs
    {
        /// <summary>
        /// Answers the firmware's SAR configuration (SarConfigurationFwOidBufferVer1).
        /// </summary>
        public const uint WiFiSarConfigFwOid = 0xFF400226;

        /// <summary>
        /// Answers the power sensor's current SAR configuration (SarConfigurationSensorOidBufferVer1).
        /// </summary>
        public const uint WiFiSarConfigSensorDynamicOid = 0xFF400227;

        /// <summary>
        /// Sensor type, sub type, then the sensor info (two chains' bands and the generic sensor's set
        /// indexes).
        /// </summary>
        public const int SarConfigurationSensorOidBufferVer1Size = 2 * sizeof(uint) + SarConfigSensorGeneric.Size;
    }
}
