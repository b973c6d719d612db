/*
 * Holds two log settings as strings, read from the keys wtflog and actorlog.
 */
using Newtonsoft.Json;

namespace Wtf.Net.Api.Configuration.Log
{

    public sealed class LogConfig
    {

        [JsonProperty("wtflog")]
        public string WtfLog { get; set; }

        [JsonProperty("actorlog")]
        public string ActorLog { get; set; }

    }

}
