namespace Prinerel.Data.WiFi.Sar
{
    /// <summary>
    /// What the power sensor senses.
    /// </summary>
    public enum PowerSensorSubType : uint
    {
        None = 0,
        Proximity = 1,
        Motion = 2
    }
}
