namespace Prinerel.Data.WiFi.Sar
{
    /// <summary>
    /// Which sensor info the sensor buffer carries.
    /// </summary>
    public enum PowerSensorType : uint
    {
        None = 0,
        Generic = 1,
        Extended = 2
    }
}
