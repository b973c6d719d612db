/*
 * Holds gateway settings mapped by Newtonsoft.Json from snake_case keys. Every value is a string
 * except the remote-disabled flag, so number-like values such as the port and the timeout arrive
 * as text and must be parsed by whatever reads them.
 */
using Newtonsoft.Json;

namespace Wtf.Net.Api.Configuration.GateWay
{

    public sealed class GateWayConfig
    {

        /// <summary>
        /// The JSON key ends in _sec, so this text holds a count of seconds.
        /// </summary>
        [JsonProperty("bus_resp_timeout_sec")]
        public string BusResponseTimeOut { get; set; }

        [JsonProperty("prefix_api")]
        public string PrefixApi { get; set; }

        [JsonProperty("prefix_content")]
        public string PrefixContent { get; set; }

        [JsonProperty("index_html")]
        public string IndexHtml { get; set; }

        [JsonProperty("html_root")]
        public string HtmlRoot { get; set; }

        [JsonProperty("upload_folder")]
        public string UploadFolder { get; set; }

        [JsonProperty("port")]
        public string Port { get; set; }

        [JsonProperty("access_control_list_remote")]
        public string AccessControlListRemote { get; set; }

        [JsonProperty("access_control_list_local")]
        public string AccessControlListLocal { get; set; }

        /// <summary>
        /// Stays false when the key is absent from the JSON.
        /// </summary>
        [JsonProperty("is_remote_disabled")]
        public bool RemoteDisabled { get; set; }

    }

}
