/*
 * Reads two fixed-width UTF-8 text fields from the payload and strips NUL characters from each.
 * The first is a 32-byte version string at offset 0, and the second is a 20-byte field at offset
 * 32.
 */
using System;
using System.Text;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeFseqVersion)]
    [FwTlvStructName("FW_TLV_FSEQ_VERSION_S")]
    public class FwTlvTypeFseqVersion : FwTlvTypeBase
    {
        internal FwTlvTypeFseqVersion(byte[] byteArray)
        {
            int localIndex = 0;

            if (byteArray.Length >= localIndex + 32)
                VersionString = Encoding.UTF8.GetString(byteArray, localIndex, 32).Replace("\0", string.Empty);
            localIndex += 32;
            // Each field is decoded only when all of it fits. A 40-byte payload therefore sets
            // VersionString and leaves Sha1String null, since the second field needs 52 bytes.
            if (byteArray.Length >= localIndex + 20)
                Sha1String = Encoding.UTF8.GetString(byteArray, localIndex, 20).Replace("\0", string.Empty);

        }
        public String VersionString { get; }
        public String Sha1String { get; }

    }
}
