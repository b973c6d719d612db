/*
 * Carries the JSON body of a dump command, holding only its reason.
 */
namespace Prinerel.Plugin.Net.Unison
{
    using Newtonsoft.Json;

    public class DumpData
    {
        [JsonProperty("reason")]
        public string reason { get; set; } = null;
    }
}
