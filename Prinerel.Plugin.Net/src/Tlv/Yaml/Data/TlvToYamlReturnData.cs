/*
 * Response of the TLV-to-YAML endpoint: the outcome message and the written path, which is empty
 * on failure.
 */
namespace Prinerel.Plugin.Net.Tlv.Yaml.Data
{
    using Newtonsoft.Json;

    internal class TlvToYamlReturnData
    {
        [JsonProperty]
        internal Prinerel.Plugin.Net.Data.Generic.OperationMessage CallResult { get; set; }

        [JsonProperty]
        internal string YamlFilePath { get;  set; }
    }
}
