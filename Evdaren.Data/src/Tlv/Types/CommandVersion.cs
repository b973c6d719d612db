/*
 * Holds four bytes describing one command: its id, its group and two structure versions. Only this
 * assembly can create one, and its values never change afterwards.
 */
namespace Evdaren.Data.Tlv.Types
{
    public class CommandVersion
    {
        internal CommandVersion(byte cmdId, byte groupId, byte structVer,byte rspStructVer)
        {
            CmdId = cmdId;
            GroupId = groupId;
            StructVer = structVer;
            RspStructVer = rspStructVer;
        }

        public byte CmdId { get; }

        public byte GroupId { get; }

        public byte StructVer { get; }

        public byte RspStructVer { get; }
        
    }
}
