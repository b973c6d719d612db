using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Types.Extensions.Arrays
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Every byte as two hex digits: the 256 lower-case pairs, indexed by their byte value,
        /// then the upper-case spellings of the pairs that hold a letter.
        /// </summary>
        public static readonly IEnumerable<string> HexStringTable = Enumerable.Range(0, 256)
            .Select(value => value.ToString("x2"))
            .Concat(Enumerable.Range(0, 256).Select(value => value.ToString("X2")).Where(hex => hex.Any(char.IsLetter)))
            .ToArray();

        private static readonly string[] ByteToHexString = HexStringTable.Take(256).ToArray();

        /// <summary>
        /// Lower-case hex digits with no prefix or separator, two per byte: { 0x0A, 0xF6 } gives
        /// "0af6".
        /// </summary>
        public static string ToHexStringFlat(this byte[] data)
        {
            return string.Concat(data.Select(value => ByteToHexString[value]));
        }

        /// <summary>
        /// The same pairs separated by single spaces: { 0x0A, 0xF6 } gives "0a f6".
        /// </summary>
        public static string ToHexString(this byte[] data)
        {
            return data == null ? null : string.Join(" ", data.Select(value => ByteToHexString[value]));
        }

        /// <summary>
        /// Reads the struct from the start of the array in its marshalled layout; throws
        /// ArgumentException when the array is shorter than that layout.
        /// </summary>
        public static T ParseAs<T>(this byte[] data) where T : struct
        {
            var size = Marshal.SizeOf<T>();
            if (data.Length < size)
            {
                throw new ArgumentException($"{data.Length} bytes are fewer than the {size} of {typeof(T).Name}.");
            }

            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
