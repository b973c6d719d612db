/*
 * Decodes a TLV payload as UTF-8 build-tag text and removes every NUL character from it. A null or
 * empty payload gives an empty string rather than null.
 */
using System;
using System.Text;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeBuildTag)]
    [FwTlvStructName("FW_TLV_BUILD_TAG_S")]
    public class FwTlvBuildTag : FwTlvTypeBase
    {

        internal FwTlvBuildTag(byte[] byteArray)
        {
            BuildTag = (byteArray == null || byteArray.Length == 0)
                ? string.Empty
                : Encoding.UTF8.GetString(byteArray, 0, byteArray.Length).Replace("\0", string.Empty);
        }

        public string BuildTag { get; }
    }
}
