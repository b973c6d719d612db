/*
 * Tests the EvdarenDb layer without a host: DebugTlvs records are parsed and turned into
 * EvdarenDbData against two default regions, then checked field by field, written with the bin and
 * yaml formatters or ToTlvData and read again. Other tests cover the converter's split of records
 * into presets by domain bits, Distinct and Equals on records, and that ids made by a read stay
 * unique.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evdaren.Data.Defs;
using Evdaren.Data.Tlv.Parser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Commands;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.ConfigSets;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Extensions;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Info;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Regions;
using Prinerel.Plugin.Net.Tlv.EvdarenDb.Formatter.Factory;
using Prinerel.Plugin.Net.Tlv.EvdarenDb.TlvToDbConverter;
using Prinerel.Plugin.Net.Tlv.Extensions;
using Xunit;
using YamlDotNet.Serialization;
using static WtfBox.Net.Tests.EvdarenDb.DebugTlvs;

namespace WtfBox.Net.Tests.EvdarenDb
{
    public class EvdarenDbTests
    {
        /// <summary>
        /// Region 3 is a DRAM region with allocation id 2, the id the Buffer records use, so reads
        /// link it to a buffer; region 52 shares its id with the files' region 52 and gives way to
        /// it.
        /// </summary>
        private static readonly Region[] DefaultRegions =
        {
            new Region { RegionId = 3, Type = 3, Name = "DRAM", Configuration = JObject.Parse("{'dramAllocationId':{'dramAllocationId':2}}") },
            new Region { RegionId = 52, Name = "replaced by the file's region 52" }
        };

        /// <summary>
        /// Parses the bytes and builds the data base with the default regions merged in.
        /// </summary>
        private static EvdarenDbData Read(byte[] tlvs) =>
            TlvDataParser.CreateNew().GetAllTlvStructs(tlvs).ToEvdarenDbData(DefaultRegions);

        [Fact]
        public void ConverterSplitsRecordsIntoPresetsByTheirDomainBits()
        {
            // Domains: 0 lands in every preset, 0x00030001 in both, 0x00010000 only in Enif and
            // 0x00000002, with no preset bits, in none; the info with domain 1 names no preset.
            var presets = new DebugTlvInfoDataToEvdarenDataBaseConverter().ConvertTlvDataToEvdarenDb(TlvDataParser.CreateNew(), Concat(
                Info(0x00010000, "Enif"), Info(0x00020000, "Vega"), Info(0x00000001, "no preset bits"),
                Command(0, 0x10), Command(0x00030001, 0x11), Command(0x00010000, 0x12), Command(0x00000002, 0x13)));

            Assert.Equal(new[] { "Enif", "Vega" }, presets.Keys);
            Assert.Equal(new[] { "10", "11", "12" }, presets["Enif"].Commands.Select(command => command.Id));
            Assert.Equal(new[] { "10", "11" }, presets["Vega"].Commands.Select(command => command.Id));
            // The preset bits are cleared once grouped.
            Assert.Equal(new uint[] { 0, 1, 0 }, presets["Enif"].Commands.Select(command => command.Domain));
            Assert.Equal(0u, presets["Vega"].InfoData.Domain);
        }

        [Fact]
        public void ReaderGivesTheWritersFormAndBindsRegionsToTriggersAndBuffers()
        {
            // The trigger mask names regions 3, 52 and 40, with policy mask 0x0202 and data 0x34,
            // 0x12; the command carries word 0x2B and bytes 7, 5, 1, 0 as data.
            var db = Read(Concat(
                Info(0, "Enif"),
                Region(0, 52, FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDeviceMemory, "periphery", 0x100, 0x10, 0xA0000000, 0xA0001000),
                Trigger(0, 0x0202, 1UL << 3 | 1UL << 52 | 1UL << 40, 0x34, 0x12),
                Buffer(0, 2),
                Command(0, 0xF6, Concat(Words(0x2B), new byte[] { 7, 5, 1, 0 })),
                ConfigSet(0, 0xA0, 1, 0xA4, 2)));

            // The file's region 52 comes first, then default region 3; the default region 52 is
            // gone.
            Assert.Equal(new uint[] { 52, 3 }, db.Regions.Select(region => region.RegionId));
            // Sizes are written in decimal, offsets and addresses as eight-digit hex.
            Assert.Equal("{\"deviceAddr\":{\"sizeInBytes\":256,\"addressOffset\":\"0x00000010\",\"address\":[\"0xA0000000\",\"0xA0001000\"]}}",
                db.Regions[0].Configuration.ToString(Formatting.None));
            var trigger = Assert.Single(db.Triggers);
            // Policy mask 0x0202 reads as a data match with a parameters override; time point
            // match and regions override stay false.
            Assert.Equal((false, true, false, true, "3412"),
                (trigger.MatchPolicy.IsTimePoint, trigger.MatchPolicy.IsData, trigger.OverridePolicy.IsRegions, trigger.OverridePolicy.IsParameters, trigger.Data));
            // Region 40 is named by the trigger but exists nowhere.
            Assert.Equal(new uint[] { 52, 3 }, db.RegionTriggers.Where(map => map.TriggerId == trigger.TriggerId).Select(map => map.RegionId));
            var buffer = Assert.Single(db.Buffers);
            // The buffer's 4 << 20 and 64 << 10 bytes read back as 4 and 64.
            Assert.Equal((4u, 64u), (buffer.RequestedBufferSize, buffer.MinBufferSize));
            // Region 3's allocation id 2 matches the buffer's, giving one usniffer that ties them.
            Assert.Equal((3u, buffer.BufferId), (db.Usniffers.Single().RegionId, db.Usniffers.Single().BufferId));
            var command = Assert.Single(db.Commands);
            Assert.Equal(("F6", "1", 100u, (ushort)3), (command.Id, command.GroupId, command.PeriodMsec, command.SeqNum));
            // The command's data fills the info's token flags, token id 7 and the names below, and
            // the info keeps that command's id.
            Assert.Equal((7, command.CommandId), (db.InfoData.TokenFlags.TokenId, db.InfoData.HostCommandId));
            Assert.Equal(new[] { "MULTICOMM", "100NS_TIMESTAMP" }, db.InfoData.TokenFlags.Config);
            Assert.Equal(new[] { "WOWLAN" }, db.InfoData.TokenFlags.Dynamic);
            // Config set words pair up as address and value, each shown as eight-digit hex.
            Assert.Equal(new[] { "0x000000A0=0x00000001", "0x000000A4=0x00000002" },
                db.ConfigSets.Single().Addresses.Select(address => address.Address + "=" + address.Value));
        }

        [Fact]
        public void BinFileReadsBackAsTheSameDataBaseAndYamlListsItsRecords()
        {
            var db = Read(Concat(
                Info(0x10, "Enif"),
                Buffer(0x10, 2),
                Region(0, 52, FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDeviceMemory, "periphery", 0x100, 0x10, 0xA0000000, 0xA0001000),
                Region(0, 60, FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDeviceTxFifo, "tx fifo", 1, 2, 0, 8, 0xC0),
                Region(0, 61, FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeTlv, "tlv", 5, 0, 0, 0),
                Trigger(0, 0x0101, 1UL << 3 | 1UL << 60 | 1UL << 61, 0x34, 0x12),
                Command(0, 0xF6, Concat(Words(0x2B), new byte[] { 7, 5, 1, 0 })),
                Command(0x20, 0x06, 0xAB),
                ConfigSet(0, 0xA0, 1)));
            var folder = Directory.CreateTempSubdirectory().FullName;
            var formatters = EvdarenDbFormatterFactory.CreateNew();

            // Both formatters get the same base path and return the path they wrote; the key is
            // given once without and once with a leading dot.
            var binFile = formatters.GetEvdarenDbFormatter("bin").FormatEvdarenDbToFile(Path.Combine(folder, "db"), db);
            var yamlFile = formatters.GetEvdarenDbFormatter(".yaml").FormatEvdarenDbToFile(Path.Combine(folder, "db"), db);

            // Reading the bin file back gives the same data base once the ids each read makes are
            // removed.
            Assert.True(JToken.DeepEquals(WithoutGeneratedIds(db), WithoutGeneratedIds(Read(File.ReadAllBytes(binFile)))));
            // The yaml's tlvs list holds nine records, as many as went in; default region 3 is not
            // among them.
            var tlvs = new DeserializerBuilder().Build().Deserialize<Dictionary<string, List<Dictionary<string, object>>>>(File.ReadAllText(yamlFile))["tlvs"];
            // Regions below 50 are the image's own and are not written.
            Assert.Equal(9, tlvs.Count);
            Assert.Equal(new object[] { "0xA0000000", "0xA0001000" }, tlvs.Single(tlv => Equals(tlv.GetValueOrDefault("regionName"), "periphery"))["addresses"]);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void LongAndNonAsciiNamesKeepTheFixedNameFieldsWhenWritten()
        {
            var db = new EvdarenDbData { InfoData = new InfoData { Name = "préréglage" } };
            db.Regions.Add(new Region { RegionId = 60, Type = 1, Name = "a region name longer than thirty-two bytes", Configuration = JObject.Parse("{'tlvOutputBitMask':{'value':5}}") });

            // Bytes 4 to 7 are the first record's length: 76 is three 4-byte words plus the
            // 64-byte name field, so the two-byte é characters do not widen it.
            var tlvs = db.ToTlvData().ToArray();

            // The info record: version, domain, image type and the 64-byte name.
            Assert.Equal(76, BitConverter.ToInt32(tlvs, 4));
            var read = Read(tlvs);
            // The region name is cut to its first 32 bytes.
            Assert.Equal(("préréglage", "a region name longer than thirty"), (read.InfoData.Name, read.Regions[0].Name));
            Assert.Equal(5u, (uint)read.Regions[0].Configuration["tlvOutputBitMask"]["value"]);
        }

        [Fact]
        public void EqualRecordsAreKeptOnceAndNullFieldsCompare()
        {
            // Distinct collapses the two equal config sets, whose null values still compare, and
            // the two empty commands.
            var db = new EvdarenDbData
            {
                ConfigSets = Enumerable.Range(0, 2).Select(_ => JsonConvert.DeserializeObject<ConfigSet>("{'configsetId':1,'address':[{'address':'0xA0','value':null}]}")).ToList(),
                Commands = new List<Command> { new Command(), new Command() }
            }.Distinct();
            var token = new Command { Id = "F6", GroupId = "1", Data = "2B01" };
            var noData = new Command { Id = "F6", GroupId = "1" };

            Assert.Single(db.ConfigSets);
            Assert.Single(db.Commands);
            // A command with data and one without are unequal from either side.
            Assert.False(token.Equals(noData) || noData.Equals(token));
        }

        [Fact]
        public void EveryBufferOfALargeDataBaseGetsItsOwnId()
        {
            // A thousand identical buffer records each get a different id.
            var db = Read(Concat(Enumerable.Repeat(Buffer(0, 2), 1000).ToArray()));

            Assert.Equal(1000, db.Buffers.Select(buffer => buffer.BufferId).Distinct().Count());
        }

        /// <summary>Command, buffer, config set and trigger ids are made anew by every read.</summary>
        private static JObject WithoutGeneratedIds(EvdarenDbData db)
        {
            // Id properties are found at any depth and listed before removal, so the tree is not
            // changed while Descendants is still walking it.
            var json = JObject.FromObject(db);
            json.Descendants().OfType<JProperty>()
                .Where(property => new[] { "commandId", "bufferId", "configsetId", "triggerId", "hcmdId" }.Contains(property.Name))
                .ToList().ForEach(property => property.Remove());
            return json;
        }
    }
}
