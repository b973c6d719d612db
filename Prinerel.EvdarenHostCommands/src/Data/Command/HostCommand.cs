using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prinerel.EvdarenHostCommands.Data.Field;

namespace Prinerel.EvdarenHostCommands.Data.Command
{
    /// <summary>
    /// A host command of a group: its id and the field its data decodes into.
    /// </summary>
    public class HostCommand
    {
        [JsonProperty("cmdId")]
        public JToken CmdId { get; set; }

        [JsonProperty("data")]
        public CmdField DataInternal { get; set; }
    }
}
