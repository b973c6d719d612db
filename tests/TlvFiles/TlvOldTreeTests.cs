/*
 * Exercises the TLV plug-in's classes in process, without a host. The parser feeds the database
 * converter, the YAML service writes and deletes files, and the external image check renames files
 * in a temporary folder. The file also defines the F6 command and the debug record set that
 * TlvJobTests reuses through a static import. Each test works on its own temporary folder or byte
 * array, so no test depends on another.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evdaren.Data.Defs;
using Evdaren.Data.Tlv.Parser;
using Evdaren.Data.Tlv.Types.Enum;
using Prinerel.Plugin.Net.Tlv.CheckExternalFile;
using Prinerel.Plugin.Net.Tlv.Data.Json;
using Prinerel.Plugin.Net.Tlv.Extensions;
using Prinerel.Plugin.Net.Tlv.Yaml;
using Prinerel.Plugin.Net.Tlv.Yaml.Data;
using Wtf.Net.Imp.Context;
using WtfPlugin.Net.Api.Service.Logger;
using Xunit;
using static WtfBox.Net.Tests.EvdarenDb.DebugTlvs;

namespace WtfBox.Net.Tests.TlvFiles
{
    public class TlvOldTreeTests
    {
        /// <summary>F6 host command: token 5, config flags bits 0 and 2, dynamic bit 1.</summary>
        internal static byte[] F6Command() => Command(0, 0xF6, Words(0x2B).Concat(new byte[] { 5, 0b101, 0b10, 0 }).ToArray());

        /// <summary>Debug info, a DRAM region (TLV id 2, allocation 7), its buffer, a trigger
        /// (time point 7) selecting region 2, a config set with two address/value pairs and an F6
        /// command.</summary>
        internal static byte[] DebugRecords() => Concat(Info(0x10000, "cfg"), Region(0, 2, FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDramBuffer, "dram", 7, 0, 0, 0),
            Buffer(0, 7), Trigger(0, 0x101, 1 << 2), ConfigSet(0, 0xA0, 1, 0xB0, 2), F6Command());

        [Fact]
        public void DatabaseBindsBuffersAndTriggersToRegionsAndReadsTheTokenFlags()
        {
            // The parsed records go straight into the database model; no file is read or written.
            var db = TlvDataParser.CreateNew().GetAllTlvData(DebugRecords()).ToEvdarenDbData();

            var region = Assert.Single(db.Regions);
            var buffer = Assert.Single(db.Buffers);
            Assert.Equal((4u, 64u), (buffer.RequestedBufferSize, buffer.MinBufferSize));
            var usniffer = Assert.Single(db.Usniffers);
            // The region and the buffer are joined by one usniffer entry that carries both ids.
            Assert.Equal((region.RegionId, buffer.BufferId), (usniffer.RegionId, usniffer.BufferId));
            var regionTrigger = Assert.Single(db.RegionTriggers);
            // The trigger is bound to the region with trigger id 7, its time point.
            Assert.Equal((region.RegionId, 7u), (regionTrigger.RegionId, regionTrigger.TriggerId));
            var trigger = Assert.Single(db.Triggers);
            // The trigger matches on a time point, and its override covers regions but not data.
            Assert.True(trigger.MatchPolicy.IsTimePoint && trigger.OverridePolicy.IsRegions && !trigger.OverridePolicy.IsData);
            // The address/value pairs keep the order in which the config set lists them.
            Assert.Equal(new[] { (0xA0u, 1u), (0xB0u, 2u) }, Assert.Single(db.ConfigSets).Addresses.Select(a => (a.Address, a.Value)));

            var command = Assert.Single(db.Commands);
            // The command id is the command number 0xF6 written as lower-case hex.
            Assert.Equal(("f6", "1"), (command.Id, command.GroupId));
            // The debug info's host command id equals the id of the only command, which links the
            // two.
            Assert.Equal(("cfg", 0x10000u, command.CommandId), (db.InfoData.Name, db.InfoData.Domain, db.InfoData.HostCommandId));
            Assert.Equal(5, db.InfoData.TokenFlags.TokenId);
            // Config byte 0b101 sets bits 0 and 2, giving these two names in this order; dynamic
            // byte 0b10 sets bit 1, giving PERIPH.
            Assert.Equal(new[] { "MULTICOMM", "100NS_TIMESTAMP" }, db.InfoData.TokenFlags.Config);
            Assert.Equal(new[] { "PERIPH" }, db.InfoData.TokenFlags.Dynamic);
        }

        [Fact]
        public void F6CommandWithoutDebugInfoStillGivesTheTokenFlags()
        {
            // Without a debug info record, the token flags are still taken from the F6 command
            // alone.
            var db = TlvDataParser.CreateNew().GetAllTlvData(F6Command()).ToEvdarenDbData();

            Assert.Equal(5, db.InfoData.TokenFlags.TokenId);
            Assert.Equal(new[] { "PERIPH" }, db.InfoData.TokenFlags.Dynamic);
        }

        [Fact]
        public void YamlListsEveryRecordInHexNextToTheTlvFileWhichItDeletes()
        {
            var tlvFile = Path.Combine(Directory.CreateTempSubdirectory().FullName, "records.bin");
            File.WriteAllBytes(tlvFile, Concat(Tlv(FwTlvTypes.FwTlvTypeSwVersion, Words(71, 2, 3)),
                // Too short for the 64-byte name, which stays null.
                Tlv(FwTlvTypes.FwTlvTypeDbgInfo, Words(1, 0, 2)),
                Region(0, 2, FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeTlv, "tlv", 5, 0, 0, 0)));

            // DeleteTlvFile removes the input once the YAML has been written beside it with the
            // extension changed.
            var reply = new TlvYamlService().ConvertTlvFileToYaml(new TlvToYamlReceiveData { TlvFilePath = tlvFile, DeleteTlvFile = true });

            Assert.True(reply.CallResult.Result);
            Assert.Equal(Path.ChangeExtension(tlvFile, ".yaml"), reply.YamlFilePath);
            Assert.False(File.Exists(tlvFile));
            var yaml = File.ReadAllText(reply.YamlFilePath);
            // Numbers are written in hex without padding.
            Assert.Contains("- VersionMajor: 0x47\n  VersionMinor: 0x2\n", yaml);
            // A name that stays null is written as an empty quoted string.
            Assert.Contains("  ImageType: 0x2\n  DebugConfigName: ''\n", yaml);
            // Of the region's parameter union only the member that is set is written.
            Assert.Contains("- RegionConfParams:\n    TlvOutputBitMask: 0x5\n  DbgHeader:", yaml);
            // RegionType, unlike the other numbers, is padded to eight hex digits.
            Assert.Contains("  RegionType: 0x00000001\n  RegionName: tlv\n", yaml);
        }

        [Fact]
        public void YamlFailsForAMissingFileAndForAFileWithoutRecords()
        {
            var empty = Path.Combine(Directory.CreateTempSubdirectory().FullName, "empty.bin");
            // Six zero bytes make a file that exists but yields no records.
            File.WriteAllBytes(empty, new byte[6]);
            var service = new TlvYamlService();

            // A path that does not exist fails; its message is not checked here.
            Assert.False(service.ConvertTlvFileToYaml(new TlvToYamlReceiveData { TlvFilePath = empty + ".none" }).CallResult.Result);
            var reply = service.ConvertTlvFileToYaml(new TlvToYamlReceiveData { TlvFilePath = empty });
            Assert.Equal((false, empty + " does not contain any tlv data."), (reply.CallResult.Result, reply.CallResult.Message));
        }

        /// <summary>
        /// A logger that discards every message, so the service can be bound without a host.
        /// </summary>
        private class Log : ILogger
        {
            public void Debug(string message, int callStackDepth = 2) { }
            public void Info(string message, int callStackDepth = 2) { }
            public void Error(string message, int callStackDepth = 2) { }
            public void Error(Exception exception) { }
        }

        /// <summary>
        /// Supplies the temporary folder as the upload folder instead of asking the host for it.
        /// </summary>
        private record UploadDir(string Dir) : IUploadDirNameGetter
        {
            public Task<string> GetExternalImgUploadDir() => Task.FromResult(Dir);
        }

        [Fact]
        public async Task ExternalFilesAreRenamedByTheirExtensionAndPrefixOrByTheManifestImageId()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "Umac_strings.hex"), "");
            File.WriteAllText(Path.Combine(dir, "trace.lis"), "");
            File.WriteAllText(Path.Combine(dir, "trace.list"), "");
            // Only byte 80 of this file is set; the service names the file from its manifest,
            // which gives the _vm suffix.
            var manifest = new byte[81];
            manifest[80] = 4;
            File.WriteAllBytes(Path.Combine(dir, "vm.img"), manifest);
            var service = new ExternalImgCheckService(TlvDataParser.CreateNew(), new UploadDir(dir));
            // The service is bound with the discarding logger before any check runs.
            service.OnServiceBind(new ServiceContext { Logger = new Log() });

            async Task<(bool, string)> Check(string name)
            {
                var reply = await service.CheckExternalImage(new ImgTlvCheckReceivedData { externalImage = name });
                // On success the test compares the new file name, on failure the message.
                return (reply.CallResult.Result, reply.CallResult.Result ? reply.FileName : reply.CallResult.Message);
            }

            // Names are chosen by extension and prefix; .lis and .list both end up with the same
            // .list name.
            Assert.Equal((true, "umac_dbg_string.hex"), await Check("Umac_strings.hex"));
            Assert.Equal((true, "trm_dbg_string.list"), await Check("trace.lis"));
            Assert.Equal((true, "trm_dbg_string.list"), await Check("trace.list"));
            Assert.Equal((true, "umac_out_d0_vm.bin"), await Check("vm.img"));
            // The image is renamed, not copied: the old name no longer exists.
            Assert.True(File.Exists(Path.Combine(dir, "umac_out_d0_vm.bin")) && !File.Exists(Path.Combine(dir, "vm.img")));
            // So a second check of the old name fails.
            Assert.Equal((false, "External file does not exist"), await Check("vm.img"));
            // A name that steps into the parent folder is rejected as invalid.
            Assert.Equal((false, "External image is invalid"), await Check("../vm.img"));
        }
    }
}
