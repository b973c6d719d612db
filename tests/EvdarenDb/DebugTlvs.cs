/*
 * Builders for the debug TLV records the EvdarenDb tests parse, convert and compare. Each value
 * opens with version 1 and the caller's domain, followed by fixed fields tests can assert after a
 * round trip; Concat joins records into one stream.
 */
using System;
using System.Linq;
using System.Text;
using Evdaren.Data.Defs;
using Evdaren.Data.Tlv.Types.Enum;

namespace WtfBox.Net.Tests.EvdarenDb
{
    /// <summary>
    /// Debug TLV records as the firmware writes them: [int32 type][int32 length][value].
    /// </summary>
    internal static class DebugTlvs
    {
        internal static byte[] Words(params uint[] words) => words.SelectMany(BitConverter.GetBytes).ToArray();

        /// <summary>
        /// The length field counts all parts joined, so a record is 8 header bytes plus that count.
        /// </summary>
        internal static byte[] Tlv(FwTlvTypes type, params byte[][] parts)
        {
            var value = parts.SelectMany(part => part).ToArray();
            return BitConverter.GetBytes((int)type).Concat(BitConverter.GetBytes(value.Length)).Concat(value).ToArray();
        }

        private static byte[] Text(string text, int size) => Encoding.UTF8.GetBytes(text.PadRight(size, '\0'));

        /// <summary>
        /// Value: version 1, domain, image type 2, then the 64-byte name, 76 bytes in all.
        /// </summary>
        internal static byte[] Info(uint domain, string name) =>
            Tlv(FwTlvTypes.FwTlvTypeDbgInfo, Words(1, domain, 2), Text(name, 64));

        /// <summary>Group 1; data after the 20-byte head.</summary>
        internal static byte[] Command(uint domain, byte id, params byte[] data) =>
            Tlv(FwTlvTypes.FwTlvTypeDbgHcmd, Words(1, domain, 5, 100), new byte[] { id, 1, 3, 0 }, data);

        internal static byte[] Region(uint domain, uint regionId, FwEvdarenDbgRegionTypes type, string name, params uint[] parameters) =>
            Tlv(FwTlvTypes.FwTlvTypeDbgRegion, Words(1, domain, regionId, (uint)type), Text(name, 32), Words(parameters));

        /// <summary>
        /// The 64-bit regions mask goes out as its low word then its high word: bit 52 lands in the
        /// second word as 1 &lt;&lt; 20.
        /// </summary>
        internal static byte[] Trigger(uint domain, uint policyMask, ulong regionsMask, params byte[] data) =>
            Tlv(FwTlvTypes.FwTlvTypeDbgTrigger, Words(1, domain, 7, 2, policyMask, 10, 1, 1, 0, 0, 0, (uint)regionsMask, (uint)(regionsMask >> 32)), data);

        /// <summary>4 MB requested, 64 KB minimum.</summary>
        internal static byte[] Buffer(uint domain, uint allocationId) =>
            Tlv(FwTlvTypes.FwTlvTypeDbgBufferAllocation, Words(1, domain, allocationId, 1, 4 << 20, 2, 64 << 10));

        /// <summary>
        /// After the domain come time point 3, type 1 and offset 0x10, then the address and value
        /// words in pairs.
        /// </summary>
        internal static byte[] ConfigSet(uint domain, params uint[] addressValuePairs) =>
            Tlv(FwTlvTypes.FwTlvTypeDbgConfigSet, Words(1, domain, 3, 1, 0x10), Words(addressValuePairs));

        internal static byte[] Concat(params byte[][] tlvs) => tlvs.SelectMany(tlv => tlv).ToArray();
    }
}
