/*
 * Decodes a TLV value of eight unsigned 32-bit fields laid out back to back at offsets 0, 4 and so
 * on up to 28, 32 bytes in all, read with BitConverter in the machine's byte order. Each field is
 * set only when all four of its bytes fit in the value, and later fields stay 0. A 20-byte value
 * fills LogErrAddr through AliveCounterAddr and leaves ScdBaseAddr, StFwrdAddr and StFwrdSize at
 * 0; a 22-byte value gives the same result, since two trailing bytes cannot form a field.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeLmacAliveAddrs), FwTlvStructName("FW_TLV_LMAC_ALIVE_ADDRS_S")]
    public class FwTlvTypeLmacAliveAddress : FwTlvTypeBase
    {
        internal FwTlvTypeLmacAliveAddress(byte[] byteArray)
        {
            var offset = 0;

            if (byteArray.Length >= offset + 4)
            {
                this.LogErrAddr = BitConverter.ToUInt32(byteArray, offset);
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.PrintSramAddr = BitConverter.ToUInt32(byteArray, offset);
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.CpuRegsAddr = BitConverter.ToUInt32(byteArray, offset);
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.DebugMonitorCfgAddr = BitConverter.ToUInt32(byteArray, offset);
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.AliveCounterAddr = BitConverter.ToUInt32(byteArray, offset);
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.ScdBaseAddr = BitConverter.ToUInt32(byteArray, offset);
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.StFwrdAddr = BitConverter.ToUInt32(byteArray, offset);
            }
            offset += 4;

            if (byteArray.Length >= offset + 4)
            {
                this.StFwrdSize = BitConverter.ToUInt32(byteArray, offset);
            }
        }

        public uint LogErrAddr { get; }
        public uint PrintSramAddr { get; }
        public uint CpuRegsAddr { get; }
        public uint DebugMonitorCfgAddr { get; }
        public uint AliveCounterAddr { get; }
        public uint ScdBaseAddr { get; }

        /// <summary>
        /// StFwrdAddr and StFwrdSize sit at offsets 24 and 28, the last two of the eight fields.
        /// </summary>
        public uint StFwrdAddr { get; }
        public uint StFwrdSize { get; }
    }
}
