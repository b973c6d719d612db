/*
 * Reads the first four bytes of a TLV payload as the Options word. There is no length check, so a
 * payload shorter than four bytes makes BitConverter throw.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeBuildOptions)]
    [FwTlvStructName("FW_TLV_BUILD_OPTIONS_S")]
    public class FwTlvTypeBuildOptions : FwTlvTypeBase
    {
        internal FwTlvTypeBuildOptions(byte[] byteArray) => Options = BitConverter.ToUInt32(byteArray, 0);

        public uint Options { get; }
    }
}
