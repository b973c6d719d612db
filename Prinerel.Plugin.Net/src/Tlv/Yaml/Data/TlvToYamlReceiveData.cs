/*
 * Request body for the TLV-to-YAML endpoint, naming the source file, an optional destination and
 * whether to delete the source.
 */
namespace Prinerel.Plugin.Net.Tlv.Yaml.Data
{
    using Newtonsoft.Json;

    internal class TlvToYamlReceiveData
    {
        [JsonProperty]
        internal bool DeleteTlvFile { get; set; }

        [JsonProperty]
        internal string TlvFilePath { get; set; }

        [JsonProperty]
        internal string YamlDestinationFilePath { get; set; }
    }
}
