/*
 * Command record read from JSON, with equality keyed on Id and GroupId and a special rule for one
 * command id. Equality ignores the numeric fields such as CommandId, TimePoint, SeqNum and Domain.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Commands
{
    /// <summary>
    ///     Command property struct.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class Command : IEquatable<Command>
    {
        /// <summary>
        /// With the token id below, these select the two-character Data comparison in Equals.
        /// </summary>
        internal static readonly string WifiFwDebugCommandId = "f6";
        internal static readonly string WifiFwDebugTokenId = "2B";

        /// <summary>
        ///     Command ID.
        /// </summary>
        [JsonProperty("id")]
        internal string Id { get; set; } = null;

        /// <summary>
        ///     Command group ID.
        /// </summary>
        [JsonProperty("groupId")]
        internal string GroupId { get; set; } = null;

        /// <summary>
        ///     Command data.
        /// </summary>
        [JsonProperty("data")]
        internal string Data { get; set; } = null;

        [JsonProperty("commandId")]
        internal uint CommandId { get; set; }

        /// <summary>
        ///     Command time point.
        /// </summary>
        [JsonProperty("timePoint")]
        internal uint TimePoint { get; set; }
        
        /// <summary>
        ///     Command period (in milliseconds).
        /// </summary>
        [JsonProperty("periodMsec")]
        internal uint PeriodMsec { get; set; }
        
        /// <summary>
        ///     Command sequence number.
        /// </summary>
        [JsonProperty("seqNum")]
        internal ushort SeqNum { get; set; }
        
        /// <summary>
        ///     Command domain.
        /// </summary>
        [JsonProperty("domain")]
        internal uint Domain { get; set; }
        
        [JsonProperty("isDesigned")]
        internal bool IsDesigned { get; set; }
        
        /// <inheritdoc />
        public bool Equals(Command command)
        {
            if (command is null)
                return false;

            if (ReferenceEquals(this, command))
                return true;

            // Both ids are compared case-insensitively with the invariant culture; null equals
            // only null.
            var isIdEqual = string.Equals(Id, command.Id, StringComparison.InvariantCultureIgnoreCase) && string.Equals(GroupId, command.GroupId, StringComparison.InvariantCultureIgnoreCase);

            // Ends the check early with false.
            if (!isIdEqual)
                return isIdEqual;

            // A null Id or Data, or another command's Data shorter than the token, takes the
            // plain comparison below instead.
            if (string.Equals(Id, WifiFwDebugCommandId, StringComparison.InvariantCultureIgnoreCase) && Data?.StartsWith(WifiFwDebugTokenId, StringComparison.InvariantCultureIgnoreCase) == true && command.Data?.Length >= 2)
            {
                // Only the first two characters are compared, and exactly, so "2B01" equals "2BFF"
                // but not "2b01". The branch is taken only when this instance's Data starts with
                // the token, so the result can depend on which side is asked.
                return isIdEqual && Data[0] == command.Data[0] && Data[1] == command.Data[1];
            }

            // Every other command needs Data equal ignoring case; two null Data values match.
            return isIdEqual && string.Equals(Data, command.Data, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <inheritdoc />
        public override bool Equals(object command)
        {
            if (command is null)
                return false;

            if (ReferenceEquals(this, command))
                return true;

            return command.GetType() == GetType() && Equals((Command) command);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                // Only Id and GroupId are hashed, using the same case-insensitive comparer as
                // Equals, so commands that are equal under either Data rule still share a hash.
                // Null is hashed as an empty string.
                var hashCode = StringComparer.InvariantCultureIgnoreCase.GetHashCode(Id ?? "");
                hashCode = hashCode * 397 ^ StringComparer.InvariantCultureIgnoreCase.GetHashCode(GroupId ?? "");
                return hashCode;
            }
        }

        public static bool operator ==(Command firstCommand, Command secondCommand)
        {
            return Equals(firstCommand, secondCommand);
        }

        public static bool operator !=(Command firstCommand, Command secondCommand)
        {
            return !Equals(firstCommand, secondCommand);
        }
    }
}
