/*
 * JSON record for one command entry in the Evdaren database. CommandId, TimePoint and Domain are
 * unsigned 32-bit values, Id, GroupId and Data are free text, and IsDesigned is a flag, each under
 * its camelCase key.
 */
using Newtonsoft.Json;

namespace Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.Commands
{
    internal class Command
    {
        [JsonProperty("commandId")]
        internal uint CommandId { get; set; }

        [JsonProperty("id")]
        internal string Id { get; set; }

        [JsonProperty("groupId")]
        internal string GroupId { get; set; }

        [JsonProperty("timePoint")]
        internal uint TimePoint { get; set; }

        [JsonProperty("domain")]
        internal uint Domain { get; set; }

        [JsonProperty("data")]
        internal string Data { get; set; }

        [JsonProperty("isDesigned")]
        internal bool IsDesigned { get; set; }
    }
}
