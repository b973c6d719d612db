/*
 * Maps one group object of the definition JSON, keeping groupId as a raw token of any JSON kind.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Prinerel.EvdarenHostCommands.Data.Command
{
    /// <summary>
    /// A host-command group of a hardware's definition file.
    /// </summary>
    public class Group
    {
        [JsonProperty("groupId")]
        public JToken GroupId { get; set; }

        /// <summary>
        /// Starts empty, so a group with no commands array still enumerates as empty.
        /// </summary>
        [JsonProperty("commands")]
        public List<HostCommand> CommandsInternal { get; set; } = new List<HostCommand>();

        [JsonIgnore]
        public IEnumerable<HostCommand> Commands => CommandsInternal;
    }
}
