/*
 * Reads one unsigned 32-bit channels value from the first four bytes of a TLV value and ignores
 * any further bytes; with fewer than four bytes, BitConverter throws.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeSupportedChannelsInScanCommand), FwTlvStructName("FW_TLV_SUPPORTED_CHANNELS_IN_SCAN_COMMAND_S")]
    public class FwTlvTypeSupportedChannelsInScanCommand : FwTlvTypeBase
    {
        internal FwTlvTypeSupportedChannelsInScanCommand(byte[] byteArray)
        {
            this.Channels = BitConverter.ToUInt32(byteArray, 0);
        }

        public uint Channels { get; }
    }
}
