/*
 * String helpers for number parsing, C-style formatting, hex decoding and Windows long-path
 * prefixing. Parsing routes through IsHexString: a string counts as hex when it has a 0x prefix or
 * contains hex letters, and is otherwise read as decimal. Path alignment first validates a rooted,
 * non-network, unprefixed path and normalizes it with Path.GetFullPath. It then adds the long-path
 * prefix when the result reaches the file or directory length limit.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Types.Extensions.String.DataFormatter;
using Types.Extensions.Arrays;

namespace Types.Extensions.String
{
    public static class StringExtensions
    {
        /// <summary>
        /// Maps each entry of ByteArrayExtensions.HexStringTable to the byte it parses to as hex;
        /// FromHexString looks up two-character pieces here.
        /// </summary>
        private static readonly IDictionary<string, byte> HexStringToByteTable = ByteArrayExtensions.HexStringTable.ToDictionary(key => key, key => byte.Parse(key, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        private static readonly IDataFormatter CStyleDataFormatter = new CStyleDataFormatter();
        private static readonly Regex HexRegEx = new Regex("^[a-fA-F0-9]+$");
        /// <summary>
        /// Allows leading signs and whitespace, then digits mixed with spaces, so "-12" and "+ 1 2"
        /// both match.
        /// </summary>
        private static readonly Regex NumericRegEx = new Regex(@"^[\-\+\s]*[0-9\s]+$");
        private static readonly Regex NegativeNumericRegEx = new Regex(@"^[\-]{1}[0-9\s]+$");
        internal static readonly int MaxDirectoryPathSize = 247;
        internal static readonly int MaxFilePathSize = 260;
        internal static readonly string LongPathPrefix = "\\\\?\\";
        internal static readonly string NetworkPathPrefix = "\\\\";

        public static uint HexToUint(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return 0u;
            }

            return System.Convert.ToUInt32(input.RemoveHexPrefix(),16);
        }

        public static int HexToInt(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return 0;
            }

            return System.Convert.ToInt32(input.RemoveHexPrefix(),16);
        }

        /// <summary>
        /// IsHexString picks the base, so "10" gives 10 but "1A" and "0x10" give 26 and 16; an
        /// empty or null input gives 0.
        /// </summary>
        public static uint ToUint(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return 0;
            }

            return input.IsHexString() ? System.Convert.ToUInt32(input.RemoveHexPrefix(), 16) : System.Convert.ToUInt32(input);
        }
        
        public static int ToInt(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return 0;
            }

            return input.IsHexString() ? System.Convert.ToInt32(input.RemoveHexPrefix(), 16) : System.Convert.ToInt32(input);
        }
        
        public static bool IsHexString(this string input)
        {
            // A string of digits alone is never hex without the prefix, since it matches
            // NumericRegEx first.
            return input.StartsWithHexPrefix() || !NumericRegEx.IsMatch(input) && HexRegEx.IsMatch(input);
        }

        public static bool StartsWithHexPrefix(this string str)
        {
            return !string.IsNullOrEmpty(str) && str.StartsWith("0x", System.StringComparison.InvariantCultureIgnoreCase);
        }

        public static string RemoveHexPrefix(this string str)
        {
            if (!str.StartsWithHexPrefix())
            {
                return str;
            }

            return str.Remove(0,"0x".Length);
        }

        public static bool IsNumericString(this string input)
        {
            return !input.IsHexString() && NumericRegEx.IsMatch(input);
        }

        public static bool IsNegative(this string input)
        {
            return !IsHexString(input) && NegativeNumericRegEx.IsMatch(input);
        }
        
        public static bool IsBinary(this string input)
        {
            // Requires a run of 0s and 1s at the start ending at a word boundary, so "101" and
            // "101 x" pass and "102" fails.
            return !string.IsNullOrEmpty(input) && Regex.IsMatch(input, @"\b\A[0-1]+\b");
        }

        public static string FromCStyleFormat(this string cStyleFormat, params object[] arguments)
        {
            return CStyleDataFormatter.FormatData(cStyleFormat, arguments);
        }

        public static string AlignFilePathToLongPath(this string filePath)
        {
            if (!TryValidateCompatibleFilePath(filePath, out var validatedFilePath))
            {
                return filePath;
            }

            return FilePathToLongFilePath(validatedFilePath);
        }

        /// <summary>
        /// An extensionless path counts as a directory and is prefixed from 247 characters;
        /// otherwise the 260-character file rule applies. So a 250-character folder path is
        /// prefixed, while a 250-character path ending in .txt is returned as is.
        /// </summary>
        public static string AlignPathToLongPath(this string path)
        {
            if (!TryValidateCompatibleFilePath(path, out var validatedPath))
            {
                return path;
            }

            bool IsPathDirectory()
            {
                return !Path.HasExtension(validatedPath);
            }

            if (IsPathDirectory() && validatedPath.Length>=MaxDirectoryPathSize)
            {
                return LongPathPrefix + validatedPath;
            }

            return FilePathToLongFilePath(validatedPath);
        }

        /// <summary>
        /// The body runs only on enumeration, so an odd length throws at the first MoveNext rather
        /// than at the call; a pair missing from the table throws KeyNotFoundException.
        /// </summary>
        public static IEnumerable<byte> FromHexString(this string hexStr)
        {
            if (hexStr.Length % 2 != 0)
            {
                throw new System.ArgumentException("Length must be an even number");
            }

            for (var index = 0; index < hexStr.Length; index += 2)
            {
                yield return HexStringToByteTable[hexStr.Substring(index, 2)];
            }
        }

        private static string FilePathToLongFilePath(string filePath)
        {
            if (filePath.Length < MaxFilePathSize)
            {
                return filePath;
            }
            return LongPathPrefix + filePath;
        }

        /// <summary>
        /// Rejects unrooted or empty paths and those already starting with the long-path or network
        /// prefix, so an existing prefix is not doubled.
        /// </summary>
        private static bool IsPathCompatibleFilePath(string path)
        {
            if (!Path.IsPathRooted(path))
            {
                return false;
            }

            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            if (path.StartsWith(LongPathPrefix))
            {
                return false;
            }

            if (path.StartsWith(NetworkPathPrefix))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the raw path, then checks again after Path.GetFullPath resolves segments such as
        /// "..", and hands back the full path only if both pass; on false the callers return the
        /// input unchanged.
        /// </summary>
        private static bool TryValidateCompatibleFilePath(string filePath, out string validatedPath)
        {
            validatedPath = default;

            var isValidPath = IsPathCompatibleFilePath(filePath);
            if (isValidPath)
            {
                var fullPath = Path.GetFullPath(filePath);
                isValidPath = IsPathCompatibleFilePath(fullPath);
                if (isValidPath)
                {
                    validatedPath = fullPath;
                }
            }

            return isValidPath;
        }
    }
}
