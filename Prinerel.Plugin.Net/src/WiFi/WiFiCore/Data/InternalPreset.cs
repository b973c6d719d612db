/*
 * Defines JSON shapes, mapped through Newtonsoft attributes, for presets and websocket
 * notifications. Preset and PresetData carry the same seven snake_case keys under different
 * property names. InternalPreset nests its configuration as preset_config, then default, then
 * wifi_fw. WsNotification wraps a reference-type payload with a channel name.
 * WsNotificationMessage defines four type constants beside its notif_type field.
 */
using Newtonsoft.Json;
using System;

namespace Prinerel.Plugin.Net.WiFi.WiFiCore.Data
{
    class InternalPreset
    {
        /// <summary>
        /// JsonProperty makes Newtonsoft read and write these internal properties, which it would
        /// otherwise skip.
        /// </summary>
        [JsonProperty("preset_id")]
        internal string PresetId { get; set; } = null;
        [JsonProperty("name")]
        internal string Name { get; set; } = null;
        [JsonProperty("type")]
        internal string Type { get; set; } = null;
        [JsonProperty("preset_config")]
        internal PresetConf PresetConfig { get; set; } = null;
    }

    /// <summary>
    /// Flat form of a preset whose property names repeat the JSON keys.
    /// </summary>
    class PresetData
    {
        [JsonProperty("bt_fw")]
        internal string bt_fw { get; set; } = null;
        [JsonProperty("bt_host")]
        internal string bt_host { get; set; } = null;
        [JsonProperty("name")]
        internal string name { get; set; } = null;
        [JsonProperty("preset_id")]
        internal string preset_id { get; set; } = null;
        [JsonProperty("type")]
        internal string type { get; set; } = null;
        [JsonProperty("wifi_name")]
        internal string wifi_name { get; set; } = null;
        [JsonProperty("wifi_src")]
        internal string wifi_src { get; set; } = null;
    }

    /// <summary>
    /// The JSON key "default" is a C# keyword, so it maps to the Default property.
    /// </summary>
    class PresetConf
    {
        [JsonProperty("default")]
        internal PresetDefaultConf Default { get; set; } = null;
    }

    class Preset
    {
        [JsonProperty("preset_id")]
        internal string PresetId { get; set; } = null;
        [JsonProperty("name")]
        internal string Name { get; set; } = null;
        [JsonProperty("type")]
        internal string Type { get; set; } = null;
        [JsonProperty("wifi_src")]
        internal string WifiSrc { get; set; } = null;
        [JsonProperty("bt_fw")]
        internal string BtFw { get; set; } = null;
        [JsonProperty("bt_host")]
        internal string BtHost { get; set; } = null;
        [JsonProperty("wifi_name")]
        internal string WifiName { get; set; } = null;
    }

    class PresetDefaultConf
    {
        /// <summary>
        /// Maps the nested wifi_fw object with its name, external and internal fields.
        /// </summary>
        [JsonProperty("wifi_fw")]
        internal PresetWifiFwConf Wififw { get; set; } = null;
        [JsonProperty("bt_host")]
        internal string BtHost { get; set; } = null;
        [JsonProperty("bt_fw")]
        internal string BtFw { get; set; } = null;
    }

    class PresetWifiFwConf
    {
        [JsonProperty("name")]
        internal string Name { get; set; } = null;
        [JsonProperty("external")]
        internal string External { get; set; } = null;
        [JsonProperty("internal")]
        internal string Internal { get; set; } = null;
    }

    /// <summary>
    /// The class constraint is what lets Data default to null for any payload type.
    /// </summary>
    class WsNotification<TDataType> where TDataType : class
    {
        [JsonProperty("data")]
        internal TDataType Data { get; set; } = null;
        [JsonProperty("channel")]
        internal string Channel { get; set; } = null;
    }

    class WsNotificationMessage
    {
        /// <summary>
        /// Being const, these values are not serialised; they only name the possible notif_type
        /// strings.
        /// </summary>
        internal const string NOTIF_TYPE_SUCCESS = "SUCCESS";
        internal const string NOTIF_TYPE_ERROR = "ERROR";
        internal const string NOTIF_TYPE_INFO = "INFO";
        internal const string NOTIF_TYPE_WARNING = "WARNING";
        [JsonProperty("notif_data")]
        internal string Data { get; set; } = null;
        [JsonProperty("notif_msg")]
        internal string Message { get; set; } = null;
        [JsonProperty("notif_type")]
        internal string Type { get; set; } = null;
    }
}
