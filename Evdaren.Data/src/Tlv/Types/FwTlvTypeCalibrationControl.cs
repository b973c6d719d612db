/*
 * Reads FlowTrigger from offset 0 and EventTrigger from offset 4 of a calibration control payload,
 * as 32-bit words. A word is taken only when all four of its bytes are present, so a shorter
 * payload leaves that trigger at 0. Bytes past offset 8 are ignored.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeCalibrationControl)]
    [FwTlvStructName("FW_TLV_CALIB_CONTROL_S")]
    public class FwTlvTypeCalibrationControl : FwTlvTypeBase
    {
        internal FwTlvTypeCalibrationControl(byte[] byteArray)
        {
            int localIndex = 0;
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                FlowTrigger = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                EventTrigger = BitConverter.ToUInt32(byteArray, localIndex);
        }

        public uint FlowTrigger { get;}
        public uint EventTrigger { get;}
    }
}
