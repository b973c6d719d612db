/*
 * Unit tests for the byte, string and bit extension helpers. They cover hex text in both
 * directions and its failures, reading a struct out of raw bytes, parsing unsigned and signed
 * numbers from decimal or hex text, filling a BitArray from small integers, and C-style format
 * strings. Each test builds its own inputs and shares no state with the others.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Types.Extensions.Arrays;
using Types.Extensions.String;
using Xunit;

namespace WtfBox.Net.Tests.TypesExtensions
{
    public class HexAndNumberTests
    {
        /// <summary>
        /// Under the default sequential layout the uint is followed by three bytes and padded to
        /// 4-byte alignment, so the struct is 8 bytes long and the field order decides which input
        /// byte lands in which field.
        /// </summary>
        private struct TokenConfig
        {
            internal uint Type;
            internal byte TokenNumber;
            internal byte PresetConfigFlags;
            internal byte DynamicPresetBitmask;
        }

        [Fact]
        public void HexTextRoundTripsThroughBothCases()
        {
            var data = new byte[] { 0x00, 0x0A, 0xF6, 0xFF };

            Assert.Equal("000af6ff", data.ToHexStringFlat());
            Assert.Equal(data, "000af6ff".FromHexString().ToArray());
            Assert.Equal(data, "000AF6FF".FromHexString().ToArray());
        }

        [Fact]
        public void FromHexStringRefusesOddLengthAndNonHexPairs()
        {
            // "abc" has an odd length; "zz" has an even length but its characters are not hex.
            // ToArray makes the result get built inside the lambda, where Assert.Throws can see
            // the exception.
            Assert.Throws<ArgumentException>(() => "abc".FromHexString().ToArray());
            Assert.Throws<KeyNotFoundException>(() => "zz".FromHexString().ToArray());
        }

        [Fact]
        public void ParseAsReadsTheStructLayoutAndRefusesShortData()
        {
            // Bytes 0x2B,0,0,0 are read little-endian into Type as 0x2B, bytes 4 to 6 fill the
            // three byte fields in order, and the eighth byte is padding.
            var command = new byte[] { 0x2B, 0, 0, 0, 7, 0x05, 0x02, 0 }.ParseAs<TokenConfig>();

            Assert.Equal(0x2Bu, command.Type);
            Assert.Equal(7, command.TokenNumber);
            Assert.Equal(0x05, command.PresetConfigFlags);
            Assert.Equal(0x02, command.DynamicPresetBitmask);
            // Three bytes are fewer than the struct's size, and the test expects
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => new byte[] { 1, 2, 3 }.ParseAs<TokenConfig>());
        }

        /// <summary>
        /// "10" has only digits and reads as decimal 10, "ff" has letters and reads as hex 255, the
        /// 0x prefix makes "0x10" read as 16, and empty text gives 0.
        /// </summary>
        [Theory]
        [InlineData("10", 10u)]
        [InlineData("ff", 255u)]
        [InlineData("0x10", 16u)]
        [InlineData("", 0u)]
        public void ToUintReadsDigitsAsDecimalAndLettersOrPrefixAsHex(string text, uint expected)
        {
            Assert.Equal(expected, text.ToUint());
        }

        [Fact]
        public void HexToIntKeepsTheTwosComplementBitPattern()
        {
            // All 32 bits set, read as a signed int, is -1. HexToUint keeps 0xA0000000, which is
            // above int.MaxValue.
            Assert.Equal(-1, "FFFFFFFF".HexToInt());
            Assert.Equal(0xA0000000u, "0xA0000000".HexToUint());
        }

        [Fact]
        public void FromIntegerLeavesBitsPastItsWidthClear()
        {
            // Forty bits is wider than byte, ushort or uint, so the bits above each type's width
            // must stay clear. The expected text, a 1 followed by 39 zeros, also shows that
            // ToBinaryString lists bit 0 first.
            var bits = new BitArray(40);
            var expected = "1" + new string('0', 39);

            bits.FromByte(1);
            Assert.Equal(expected, bits.ToBinaryString());
            bits.FromUshort(1);
            Assert.Equal(expected, bits.ToBinaryString());
            bits.FromUint(1);
            Assert.Equal(expected, bits.ToBinaryString());
        }

        [Fact]
        public void FromCStyleFormatReadsLongFloatAndBracesAndIgnoresSurplusArguments()
        {
            // %ld takes a long, %.2f matches the current culture's "0.00" formatting, the surplus
            // argument 6 is ignored, and literal braces come back unchanged.
            Assert.Equal("n=5", "n=%ld".FromCStyleFormat(5L));
            Assert.Equal(1.5.ToString("0.00"), "%.2f".FromCStyleFormat(1.5));
            Assert.Equal("a 5 b", "a %d b".FromCStyleFormat(5, 6));
            Assert.Equal("{5}", "{%d}".FromCStyleFormat(5));
        }
    }
}
