/*
 * Formats a uint as hex, binary or a bit array, and masks then shifts it.
 */
using System;
using System.Linq;

namespace Types.Extensions.Integer
{
    public static class UintExtensions
    {
        public static string ToHexString(this uint number)
        {
            // X8 gives at least eight uppercase digits, so 255 gives 0x000000FF.
            return "0x" + number.ToString("X8");
        }
        
        public static string ToBinString(this uint number)
        {
            return (Convert.ToString(number, 2) ?? "").PadLeft(32).Replace(' ', '0');
        }

        /// <summary>
        /// Element 0 is the lowest bit, as in the int version.
        /// </summary>
        public static bool[] ToBooleanArray(this uint i) => new string(Convert.ToString(i, 2)
                                                         .PadLeft(32)
                                                         .Replace(' ', '0')
                                                         .Reverse()
                                                         .ToArray())
                                                         .Select(s => s.Equals('1'))
                                                         .ToArray();

        /// <summary>
        /// Unlike the int version, this masks before shifting: 0xFF with mask 0x0F at position 4
        /// gives 0xF0.
        /// </summary>
        public static uint MaskedInt(this uint number, int position, uint mask)
        {
            if (position < 0 || position >= 32)
            {
                return number;
            }
            return (number & mask) << position;
        }
    }
}
