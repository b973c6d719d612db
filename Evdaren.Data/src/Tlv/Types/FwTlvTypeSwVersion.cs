/*
 * Decodes a software-version TLV value into three unsigned 32-bit numbers at offsets 0, 4 and 8. A
 * field whose four bytes do not fit stays 0, so an 8-byte value, for example, yields major and
 * minor numbers and a LocalBuild of 0.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeSwVersion), FwTlvStructName("FW_TLV_SW_VERSION_S")]
    public class FwTlvTypeSwVersion : FwTlvTypeBase
    {
        internal FwTlvTypeSwVersion(byte[] byteArray)
        {
            var offset = 0;

            if (byteArray.Length >= offset + 4)
            {
                this.VersionMajor = BitConverter.ToUInt32(byteArray, offset);
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.VersionMinor = BitConverter.ToUInt32(byteArray, offset);
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.LocalBuild = BitConverter.ToUInt32(byteArray, offset);
            }
        }

        public uint VersionMajor { get; }
        public uint VersionMinor { get; }
        public uint LocalBuild { get; }
    }
}
