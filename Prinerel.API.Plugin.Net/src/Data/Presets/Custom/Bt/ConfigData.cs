/*
 * Object model for a Bt custom-preset configuration document. ConfigData holds metadata and
 * content, and content holds bthost_config. That in turn groups ETW event switches, log collection
 * settings and per-driver log switches. Booleans default to false when their keys are missing.
 * Nested objects default to null, so readers must check HostConfig, EtwEvents, LogCollections and
 * DriverLog before use.
 */
using Newtonsoft.Json;

namespace Prinerel.API.Plugin.Net.Data.Presets.Custom.Bt
{
    /// <summary>
    /// One boolean switch per driver key. Some keys contain hyphens, such as "msft-hci" and
    /// "s5-logs", so each property names its key explicitly.
    /// </summary>
    public class BtDriver
    {
        [JsonProperty("ibtusb")]
        public bool IBtUsb { get; set; }

        [JsonProperty("msusb")]
        public bool MsUsb { get; set; }

        [JsonProperty("msft")]
        public bool Msft { get; set; }

        [JsonProperty("msft-hci")]
        public bool MsftHci { get; set; }

        [JsonProperty("ibtuart")]
        public bool IBtUart { get; set; }

        [JsonProperty("sercx2")]
        public bool SerCx2 { get; set; }

        [JsonProperty("msuart")]
        public bool MsUart { get; set; }

        [JsonProperty("ibtusc")]
        public bool IBtUsc { get; set; }

        [JsonProperty("acpi")]
        public bool Acpi { get; set; }

        [JsonProperty("audio")]
        public bool Audio { get; set; }

        [JsonProperty("ixbtusb")]
        public bool IxBtUsb { get; set; }

        [JsonProperty("lpssuart")]
        public bool LpssUart { get; set; }

        [JsonProperty("ibtsiva")]
        public bool IBtSiva { get; set; }

        [JsonProperty("ibtusbbl")]
        public bool IBtUsbBl { get; set; }

        [JsonProperty("uart")]
        public bool Uart { get; set; }

        [JsonProperty("ibtbpl")]
        public bool IBtBpl { get; set; }

        [JsonProperty("ibtpci")]
        public bool IBtPci { get; set; }

        /// <summary>
        /// Uses the same "s5-logs" key as LogCollectionsSettings.S5Logs, but the two are separate
        /// values in different objects.
        /// </summary>
        [JsonProperty("s5-logs")]
        public bool S5logs { get; set; }
    }

    public class BtHostConfig
    {
        [JsonProperty("etw_ev")]
        public BtEtwEvents EtwEvents { get; set; }

        [JsonProperty("log_coll_set")]
        public LogCollectionsSettings LogCollections { get; set; }

        [JsonProperty("driverlog")]
        public BtDriver DriverLog { get; set; } = null;
    }

    public class ConfigData
    {
        [JsonProperty("metadata")]
        public MetaData MetaDataObj { get; set; } = null;

        [JsonProperty("content")]
        public Content ContentObj { get; set; } = null;
    }

    public class Content
    {
        [JsonProperty("bthost_config")]
        public BtHostConfig HostConfig { get; set; } = null;
    }

    /// <summary>
    /// An unnamed [JsonProperty] uses the C# property name as the key, such as "FwReadVersion",
    /// unlike the lowercase keys used elsewhere.
    /// </summary>
    public class BtEtwEvents
    {
        [JsonProperty]
        public bool FwReadVersion { get; set; }

        [JsonProperty]
        public bool UsbXactError { get; set; }

        [JsonProperty]
        public bool NoSuchDevice { get; set; }

        [JsonProperty]
        public bool IoTimeout { get; set; }

        [JsonProperty]
        public bool Telemetry { get; set; }

        [JsonProperty]
        public bool RecoveryTriggeredMsg { get; set; }

        [JsonProperty]
        public bool PerformanceCounters { get; set; }

        [JsonProperty]
        public bool FatalException { get; set; }

        [JsonProperty]
        public bool SystemException { get; set; }
    }

    public class LogCollectionsSettings
    {
        [JsonProperty("s5-logs")]
        public bool S5Logs { get; set; }

        [JsonProperty("selective-logs")]
        public bool SelectiveLogs { get; set; }

        /// <summary>
        /// A string defaulting to "0" rather than a number; the default is kept when the key is
        /// absent.
        /// </summary>
        [JsonProperty("selective-log-folders")]
        public string SelectiveLogsFolder { get; set; } = "0";
    }

    public class MetaData
    {
        /// <summary>
        /// Defaults to "Custom" when the metadata has no preset key.
        /// </summary>
        [JsonProperty("preset")]
        public string Preset { get; set; } = "Custom";
    }
}
