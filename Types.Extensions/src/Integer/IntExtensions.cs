/*
 * Formats a signed int as padded hex or binary text and as a bit array, and shifts then masks it.
 */
using System;
using System.Linq;

namespace Types.Extensions.Integer
{
    public static class IntExtensions
    {
        public static string ToHexString(this int number)
        {
            // Pads to 16 lowercase digits, so 255 gives 0x00000000000000ff; a negative number
            // yields its two's-complement digits.
            return "0x" + (Convert.ToString(number, 16) ?? "").PadLeft(16).Replace(' ', '0');
        }

        public static string ToBinString(this int number)
        {
            return (Convert.ToString(number, 2) ?? "").PadLeft(32).Replace(' ', '0');
        }

        /// <summary>
        /// The string is reversed so element 0 is the lowest bit: 5 gives true, false, true, then
        /// 29 false.
        /// </summary>
        public static bool[] ToBooleanArray(this int i) => new string(Convert
                                                          .ToString(i, 2)
                                                          .PadLeft(32)
                                                          .Replace(' ', '0')
                                                          .Reverse()
                                                          .ToArray())
                                                          .Select(s => s.Equals('1'))
                                                          .ToArray();

        /// <summary>
        /// Shifts before masking: 3 at position 4 with mask 0xF0 gives 0x30; a position outside 0
        /// to 31 returns number unchanged.
        /// </summary>
        public static int MaskedInt(this int number, int position, uint mask)
        {
            if (position < 0 || position >= 32)
            {
                return number;
            }
            return (number << position) & (int)mask;
        }
    }
}
