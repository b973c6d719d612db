/*
 * Converts between a BitArray and unsigned integers with array index 0 as the least significant
 * bit. The To methods clamp the width and give ConvertTo a per-bit shift and an OR combiner, which
 * it folds into one value. The From methods give ConvertFrom a bit test that it applies to each
 * index after clearing the array. The string and copy helpers walk the array in the same index
 * order.
 */
using System;
using System.Collections;
using System.Text;

namespace Types.Extensions.Arrays
{
    public static class BitArrayExtensions
    {
        public static ulong ToUlong(this BitArray array)
        {
            int size = array.Length <= 64 ? array.Length : 64;
            // Only the first 64 bits count; for bits [true, false, true] this ORs 1 and 4 into 5.
            return array.ConvertTo(size, (ind, state) => (ulong) (array[ind] ? 1 : 0) << ind, (v1, v2) => v1 | v2);
        }

        public static uint ToUint(this BitArray array)
        {
            var size = array.Length <= 32 ? array.Length : 32;
            return array.ConvertTo<uint>(size, (ind, state) => (uint) ((array[ind] ? 1 : 0) << ind), (v1, v2) => v1 | v2);
        }

        public static ushort ToUshort(this BitArray array)
        {
            var size = array.Length <= 16 ? array.Length : 16;
            return (ushort)array.ConvertTo<int>(size, (ind, state) => (array[ind] ? 1 : 0) << ind, (v1, v2) => v1 | v2);
        }

        public static byte ToByte(this BitArray array)
        {
            var size = array.Length <= 8 ? array.Length : 8;
            return (byte)array.ConvertTo<int>(size, (ind, state) => (array[ind] ? 1 : 0) << ind, (v1, v2) => v1 | v2);
        }

        /// <summary>
        /// Starts from new T(), which is zero for numeric types, and ORs in shiftOperator's result
        /// for each index below the smaller of Length and tSize. The state argument is 1 for a set
        /// bit and 0 for a clear one; the callers above ignore it and read the array directly.
        /// </summary>
        public static T ConvertTo<T>(this BitArray array, int tSize, Func<int,int,T> shiftOperator, Func<T, T, T> orOperator)
            where T : new()
        {
            var value = new T();
            for (int index = 0, size = array.Length <= tSize ? array.Length : tSize; index < size; index++)
            {
                value = orOperator.Invoke(array[index] ? shiftOperator.Invoke(index, 1) : shiftOperator.Invoke(index, 0), value);
            }

            return value;
        }

        /// <summary>
        /// Each index i becomes andFunc(i, target), so the array's Count, not the width of T,
        /// decides how many bits are written.
        /// </summary>
        public static void ConvertFrom<T>(this BitArray array, T target, Func<int, T, bool> andFunc)
        {
            array.SetAll(false);
            for (var i = 0; i < array.Count; i++)
            {
                // ConvertFrom clears every bit before this loop, so |= acts like a plain set; bits
                // past the width of target stay clear.
                array[i] |= andFunc.Invoke(i, target);
            }
        }

        public static void FromUint(this BitArray array, uint target)
        {
            array.ConvertFrom(target, (ind, v) => (ind < 32 && (v & (1u << ind))==(1u << ind)));
        }

        public static void FromUshort(this BitArray array, ushort target)
        {
            array.ConvertFrom(target, (ind, v) => (ind < 16 && (v & (ushort)(1 << ind)) == (ushort)(1 << ind)));
        }

        public static void FromByte(this BitArray array, byte target)
        {
            array.ConvertFrom(target, (ind, v) => (ind < 8 && (v & (byte)(1 << ind)) == (byte)(1 << ind)));
        }

        /// <summary>
        /// Index 0 comes first, so the lowest bit is leftmost: bits [true, true, false] give "110",
        /// which ToByte reads as 3.
        /// </summary>
        public static string ToBinaryString(this BitArray array)
        {
            StringBuilder s = new StringBuilder();
            for(int i = 0; i < array.Count; i++)
            {
                s.Append(array[i] ? '1' : '0');
            }
            return s.ToString();
        }

        /// <summary>
        /// size only picks the width, 16 hex digits above 32 and 8 otherwise; the bits still come
        /// from the array, so a 40-bit array with size 8 shows its low 32 bits.
        /// </summary>
        public static string ToHexString(this BitArray array, int size)
        {
            if (size <= 0)
            {
                return string.Empty;
            }

            return size > 32 ? $"0x{array.ToUlong():X16}" : $"0x{array.ToUint():X8}";
        }

        public static string ToDecimalString(this BitArray array, int size)
        {
            if (size <= 0)
            {
                return string.Empty;
            }

            return size > 32 ? $"{array.ToUlong()}" : $"{array.ToUint()}";
        }

        public static void CopyFrom(this BitArray array, BitArray fromArray)
        {
            // Copies min(count) bits.
            var size = array.Count > fromArray.Count ? fromArray.Count : array.Count;
            // Because of this clear, target bits beyond the shorter source end up false.
            array.SetAll(false);
            for (int i = 0; i < size; i++)
            {
                array[i] = fromArray[i];
            }
        }
        public static void CopyFrom(this BitArray array, bool[] fromArray)
        {
            // If fromArray is shorter than array, only its length is copied.
            var size = array.Count > fromArray.Length ? fromArray.Length : array.Count;
            array.SetAll(false);
            for (int i = 0; i < size; i++)
            {
                array[i] = fromArray[i];
            }
        }
    }
}
