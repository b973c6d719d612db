/*
 * Splits a TLV payload into 4-byte records. Each record becomes a CommandVersion holding the
 * command id, group, struct version and response struct version, in that byte order.
 */
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeCommandsVersionsList)]
    [FwTlvStructName("FW_TLV_COMMAND_VERSIONS_LIST_BODY_S")]
    public class FwTlvTypeCommandsVersionsList : FwTlvTypeBase
    {
        internal FwTlvTypeCommandsVersionsList(byte[] byteArray)
        {
            CommandsVersionList = new CommandVersion[byteArray.Length/4];
            int j = 0;
            // Bytes after the last whole record are skipped: 10 bytes give 2 entries and leave the
            // last 2 bytes unused. Payloads of 0 to 3 bytes give an empty array.
            for (int i = 0; i < byteArray.Length-3; i+=4)
            {
                CommandsVersionList[j] = new CommandVersion(byteArray[i], byteArray[i + 1], byteArray[i + 2],byteArray[i+3]);
                j++;
            }

        }

        public CommandVersion[] CommandsVersionList { get;}
    }
}
