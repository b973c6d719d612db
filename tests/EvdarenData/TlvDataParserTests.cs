/*
 * Feeds hand-built TLV byte streams to TlvDataParser and checks each record type's parsed fields.
 * Words and Text make field bytes, Tlv frames a value with its type and length, Parse joins
 * records into one stream and runs GetAllTlvData, and Region adds the debug-region head. Further
 * tests cover domain reset on debug records, records the parser drops, skips or clamps, and the
 * string dictionaries ToFlatList makes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Evdaren.Data.Defs;
using Evdaren.Data.Software;
using Evdaren.Data.Tlv.Parser;
using Evdaren.Data.Tlv.Parser.Collection.Extensions;
using Evdaren.Data.Tlv.Types;
using Evdaren.Data.Tlv.Types.Enum;
using Evdaren.Data.Tlv.Types.Extensions;
using Xunit;

namespace WtfBox.Net.Tests.EvdarenData
{
    public class TlvDataParserTests
    {
        /// <summary>
        /// Each word becomes four bytes in host byte order, the little-endian layout the records
        /// use.
        /// </summary>
        private static byte[] Words(params uint[] words) => words.SelectMany(BitConverter.GetBytes).ToArray();

        /// <summary>
        /// Pads with NULs to size characters before encoding, so an ASCII text fills exactly size
        /// bytes, e.g. "tag-1" to 12.
        /// </summary>
        private static byte[] Text(string text, int size) => Encoding.UTF8.GetBytes(text.PadRight(size, '\0'));

        /// <summary>[int32 type][int32 length][value], little-endian.</summary>
        private static byte[] Tlv(FwTlvTypes type, params byte[][] parts) => Tlv((int)type, parts.SelectMany(p => p).ToArray());

        /// <summary>
        /// The length field defaults to the value's byte count; tests pass another length, such as
        /// -1 or 12 for an 8-byte value, to write a header that disagrees with its value.
        /// </summary>
        private static byte[] Tlv(int type, byte[] value, int? length = null) =>
            BitConverter.GetBytes(type).Concat(BitConverter.GetBytes(length ?? value.Length)).Concat(value).ToArray();

        /// <summary>
        /// All records go into one stream, so one record's framing decides where the next starts;
        /// the result is listed to index records in order.
        /// </summary>
        private static List<IFwTlvTypeStruct> Parse(params byte[][] tlvs) =>
            TlvDataParser.CreateNew().GetAllTlvData(tlvs.SelectMany(t => t)).ToList();

        /// <summary>
        /// Value head: version 1, domain 0, region id 60 and the region type, then the 32-byte name
        /// and the type's parameters.
        /// </summary>
        private static byte[] Region(FwEvdarenDbgRegionTypes type, params uint[] parameters) =>
            Tlv(FwTlvTypes.FwTlvTypeDbgRegion, Words(1, 0, 60, (uint)type), Text("region", 32), Words(parameters));

        [Fact]
        public void FirmwareRecordsParseToTheirFields()
        {
            // HwType reads 0x10 and 0x20 as two 16-bit fields and its last four bytes as the radio
            // step; the command list gets one entry from its first four bytes, the trailing 9, 9
            // adding none.
            var records = Parse(
                Tlv(FwTlvTypes.FwTlvTypeSwVersion, Words(71, 2, 3)),
                Tlv(FwTlvTypes.FwTlvTypeBuildTag, Text("tag-1", 12)),
                Tlv(FwTlvTypes.FwTlvTypeHwType, new byte[] { 0x10, 0, 0x20, 0, 1, 2, 3, 4, 5, 6, 7, 8 }),
                Tlv(FwTlvTypes.FwTlvTypeCommandsVersionsList, new byte[] { 0xF6, 1, 2, 3, 9, 9 }),
                Tlv(FwTlvTypes.FwTlvTypeSvDropVersion, new byte[] { 1, 2 }),
                Tlv(FwTlvTypes.FwTlvTypeSupportedMacSku, Words(0x55)));

            var swVersion = Assert.IsType<FwTlvTypeSwVersion>(records[0]);
            Assert.Equal(new uint[] { 71, 2, 3 }, new[] { swVersion.VersionMajor, swVersion.VersionMinor, swVersion.LocalBuild });
            Assert.Equal(0x06000001u, swVersion.TlvType);
            Assert.Equal("FW_TLV_SW_VERSION_S", swVersion.StructType);
            Assert.Equal("tag-1", Assert.IsType<FwTlvBuildTag>(records[1]).BuildTag);
            var hwType = Assert.IsType<FwTlvTypeHwType>(records[2]);
            Assert.Equal((0x10, 0x20), (hwType.MacType, hwType.RadioId));
            Assert.Equal(new byte[] { 5, 6, 7, 8 }, hwType.RadioStepDash);
            var command = Assert.Single(Assert.IsType<FwTlvTypeCommandsVersionsList>(records[3]).CommandsVersionList);
            Assert.Equal((0xF6, 1, 2, 3), (command.CmdId, command.GroupId, command.StructVer, command.RspStructVer));
            // The 2-byte SvDrop value makes its constructor throw: that record alone is dropped.
            Assert.Equal(0x55u, Assert.IsType<FwTlvTypeSupportedMacSku>(records[4]).MacSku);
            // Six records were written; five come back, in stream order.
            Assert.Equal(5, records.Count);
        }

        [Fact]
        public void DebugRecordsParseToTheirFieldsAndLoseTheirPresetBits()
        {
            // Head words are version 1 and domain, where 0x00030001 and 0x00010000 carry preset
            // bits. The trigger's time point is 2, policy mask 0x101, multi-DUT 10 and regions
            // masks 5 and 0, then two data bytes.
            var records = Parse(
                Tlv(FwTlvTypes.FwTlvTypeDbgInfo, Words(1, 0x00030001, 4), Text("Enif", 64)),
                Tlv(FwTlvTypes.FwTlvTypeDbgBufferAllocation, Words(1, 0, 7, 1, 0x400000, 2, 0x1000)),
                Tlv(FwTlvTypes.FwTlvTypeDbgHcmd, Words(1, 0, 5, 100), new byte[] { 0xF6, 1, 9, 0, 0x2B, 0 }),
                Tlv(FwTlvTypes.FwTlvTypeDbgTrigger, Words(1, 0x00010000, 2, 3, 0x101, 5, 6, 7, 8, 9, 10, 5, 0), new byte[] { 0x34, 0x12 }),
                Tlv(FwTlvTypes.FwTlvTypeDbgConfigSet, Words(1, 0, 2, 3, 4, 0xA0, 0xB0)));

            var info = Assert.IsType<FwTlvTypeDbgInfo>(records[0]);
            Assert.Equal(FwTlvDebugImageType.VM, (FwTlvDebugImageType)info.ImageType);
            Assert.Equal("Enif", info.DebugConfigName);
            var buffer = Assert.IsType<FwTlvTypeDbgBufferAllocation>(records[1]);
            Assert.Equal(new uint[] { 7, 1, 0x400000, 2, 0x1000 },
                new[] { buffer.AllocationId, buffer.BufferLocation, buffer.RequestedBufferSize, buffer.MaxNumOfFragments, buffer.MinBufferSize });
            var hcmd = Assert.IsType<FwTlvTypeDbgHcmd>(records[2]);
            // CmdData is the lowercase hex of the bytes after id, group and the 16-bit sequence 9,
            // here 0x2B, 0.
            Assert.Equal((5u, 100u, (byte)0xF6, (byte)1, (ushort)9, "2b00"), (hcmd.TimePoint, hcmd.PeriodMsec, hcmd.Id, hcmd.Group, hcmd.SeqNum, hcmd.CmdData));
            var trigger = Assert.IsType<FwTlvTypeDbgTrigger>(records[3]);
            Assert.Equal((2u, 0x101u, 10u, 5u), (trigger.TimePoint, trigger.TriggerPolicyMask, trigger.MultiDutTrigger, trigger.RegionsListMask1));
            Assert.Equal(new byte[] { 0x34, 0x12 }, trigger.Data);
            var configSet = Assert.IsType<FwTlvTypeDbgConfigSet>(records[4]);
            Assert.Equal((2u, 3u, 4u), (configSet.TimePoint, configSet.ConfigSetType, configSet.AddressOffset));
            Assert.Equal(new uint[] { 0xA0, 0xB0 }, configSet.Addresses);

            var debugStructs = records.Cast<IFwTlvTypeDebugStruct>().ToList();
            // ResetDomainToDefault turns 0x00030001 into 1 and 0x00010000 into 0: the preset bits
            // go and the low bit stays.
            debugStructs.ForEach(debugStruct => debugStruct.ResetDomainToDefault());
            Assert.Equal(new uint[] { 1, 0, 0, 0, 0 }, debugStructs.Select(debugStruct => debugStruct.DbgHeader.Domain));

            // A config set that ends after its time point keeps the fields it has and no addresses.
            var shortConfigSet = Assert.IsType<FwTlvTypeDbgConfigSet>(Assert.Single(Parse(Tlv(FwTlvTypes.FwTlvTypeDbgConfigSet, Words(1, 0, 10)))));
            Assert.Equal(10u, shortConfigSet.TimePoint);
            Assert.Empty(shortConfigSet.Addresses);
        }

        [Fact]
        public void RegionParametersFollowTheRegionType()
        {
            // Device memory gets size 0x100, offset 4 and two addresses; the TX FIFO list 1, 2, 0,
            // 8, 0xC0 gives ids 1 and 2, offset 8 and one address; the special word 0x00020001
            // splits into type 1 from its low half and struct version 2 from its high half.
            var regions = Parse(
                Region(FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDeviceMemory, 0x100, 4, 0xA0000000, 0xA0001000),
                Region(FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDeviceTxFifo, 1, 2, 0, 8, 0xC0),
                Region(FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeSpecialDeviceMemory, 0x00020001, 0xD0, 0x40, 8),
                Region(FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDramBuffer),
                Region((FwEvdarenDbgRegionTypes)23, 0, 0, 0, 0)).Cast<FwTlvTypeDbgRegion>().ToList();

            Assert.Equal((60u, "region"), (regions[0].RegionId, regions[0].RegionName));
            var deviceAddr = regions[0].RegionConfParams.DeviceAddr;
            Assert.Equal((0x100u, 4u), (deviceAddr.SizeInBytes, deviceAddr.AddressOffset));
            Assert.Equal(new[] { 0xA0000000, 0xA0001000 }, deviceAddr.Addresses);
            var fifos = regions[1].RegionConfParams.Fifos;
            Assert.Equal(new uint[] { 1, 2 }, fifos.FifoIds);
            Assert.Equal(8u, fifos.AddressOffset);
            Assert.Equal(new uint[] { 0xC0 }, fifos.Addresses);
            var special = regions[2].RegionConfParams.SpecialDeviceAddr;
            Assert.Equal(((ushort)1, (ushort)2, 0xD0u, 0x40u, 8u),
                (special.SpecialAddrType, special.SpecialStructVersion, special.BaseAddress, special.SizeInBytes, special.AddressOffset));
            // Without the 16 parameter bytes nothing is read; an unknown region type is dropped.
            Assert.Null(regions[3].RegionConfParams.DramAllocationId);
            Assert.Equal(4, regions.Count);
        }

        [Fact]
        public void UndefinedTypesAreSkippedAndANegativeLengthStopsTheParse()
        {
            var swVersion = Tlv(FwTlvTypes.FwTlvTypeSwVersion, Words(1, 2, 3));

            // Stream: an undefined type, a good version, a version whose length is -1, and a
            // second good version; only the first good one returns, as parsing ends at the -1.
            var records = Parse(Tlv(0x12345678, Words(9)), swVersion, Tlv((int)FwTlvTypes.FwTlvTypeSwVersion, Words(4), -1), swVersion);
            Assert.Single(records);

            // An undefined record is skipped whole, whatever its length.
            Assert.IsType<FwTlvTypeSwVersion>(Assert.Single(Parse(Tlv(0x07000009, new byte[] { 1, 2, 3, 4, 5, 6 }), swVersion)));

            // A length past the end is clamped to the bytes left.
            var clamped = Assert.IsType<FwTlvTypeSwVersion>(Assert.Single(Parse(Tlv((int)FwTlvTypes.FwTlvTypeSwVersion, Words(1, 2), 12))));
            // Twelve bytes are claimed but only eight follow, so the third word reads as 0.
            Assert.Equal((1u, 2u, 0u), (clamped.VersionMajor, clamped.VersionMinor, clamped.LocalBuild));
            // An empty stream gives an empty list.
            Assert.Empty(Parse());
        }

        [Fact]
        public void FlatListHoldsOneStringDictionaryPerRecord()
        {
            // Trigger mask words 11 and 12 follow multi-DUT 10; the region is device memory, so
            // its parameters give size and addresses but no FIFO fields.
            var tlvs = Tlv(FwTlvTypes.FwTlvTypeDbgTrigger, Words(1, 0, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12), new byte[] { 0x34, 0x12 })
                .Concat(Region(FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDeviceMemory, 0x100, 4, 0xA0000000, 0xA0001000));

            // ToFlatList renders each parsed record as one dictionary keyed by camel-case field
            // names.
            var structs = TlvDataParser.CreateNew().GetAllTlvStructs(tlvs);
            var flatList = structs.ToFlatList();

            Assert.Equal(2, structs.Count());
            Assert.Equal("3412", flatList[0]["data"]);
            // Numbers become uppercase hex with no zero padding: mask 11 is "0xB" and the type
            // "0x7000005"; byte arrays become bare hex, 0x34, 0x12 giving "3412".
            Assert.Equal("0xB", flatList[0]["regionsListMask1"]);
            Assert.Equal("FW_TLV_DEBUG_TRIGGER_API_S_VER_1", flatList[0]["structType"]);
            Assert.Equal("0x7000005", flatList[0]["tlvType"]);
            Assert.Equal("0x100", flatList[1]["sizeInBytes"]);
            // Lists become List<object> of hex strings; only the region's own parameter kind
            // appears as a key.
            Assert.Equal(new List<object> { "0xA0000000", "0xA0001000" }, flatList[1]["addresses"]);
            Assert.False(flatList[1].ContainsKey("fifos"));
            Assert.All(flatList.SelectMany(tlv => tlv.Values), value => Assert.True(value is string || value is List<object>));
        }
    }
}
