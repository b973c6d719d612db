/*
 * Turns debug TLV records into one EvdarenDbData in a single pass, dispatching each record by its
 * runtime type and passing over any type the switch does not name. Buffers, commands, config sets
 * and triggers take their ids from NextId as they are read. The links between records are built
 * only after the pass: default regions are merged in, each trigger is mapped to the regions its
 * mask names, each buffer to the region that allocates it, and the token command fills the info.
 * That order matters, because a trigger or buffer may come before its regions, and a command may
 * come before the info record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Address;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Buffers;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Commands;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.ConfigSets;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Info;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Regions;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.RegionTriggers;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Triggers;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Usniffer;
using Prinerel.Plugin.Net.Tlv.Data.WifiFw;
using Evdaren.Data.Tlv.Parser.Collection;
using Evdaren.Data.Tlv.Types;
using Types.Extensions.Arrays;
using Types.Extensions.Integer;
using Types.Extensions.String;

namespace Prinerel.Plugin.Net.Tlv.Extensions
{
    /// <summary>
    /// The reader of the newer (3.1) evdaren data base: debug TLV records to Tlv.Data.EvdarenDb's
    /// EvdarenDbData, in the form its writer (EvdarenDbExtension.ToTlvData) reads back.
    /// </summary>
    internal static partial class TlvStructsExtensions
    {
        /// <summary>
        /// A region id is the TLV region id, the bit index in a trigger's region masks (0 to 63).
        /// </summary>
        internal static readonly uint RegionIdMask = 0x0000FFFF;

        /// <summary>
        /// The debug records of a TLV file with the default regions: a default region is added
        /// unless the file has a region with its id.
        /// </summary>
        internal static EvdarenDbData ToEvdarenDbData(this IFwTlvStructsCollection fwTlvStructs, IEnumerable<Region> defaultRegions)
        {
            // Only the debug records are kept; any other TLV record in the collection is skipped
            // by OfType.
            return BuildEvdarenDbData(fwTlvStructs.OfType<IFwTlvTypeDebugStruct>(), defaultRegions);
        }

        internal static EvdarenDbData ToEvdarenDbData(this IEnumerable<IFwTlvTypeDebugStruct> debugStructs)
        {
            // With no default regions, the result holds only the regions found in the records.
            return BuildEvdarenDbData(debugStructs, Enumerable.Empty<Region>());
        }

        /// <summary>
        /// Records are collected in input order; regions are bound to triggers and buffers, and
        /// the F6 token command to the info, once all are read.
        /// </summary>
        private static EvdarenDbData BuildEvdarenDbData(IEnumerable<IFwTlvTypeDebugStruct> debugStructs, IEnumerable<Region> defaultRegions)
        {
            var evdarenDbData = new EvdarenDbData();
            foreach (var debugStruct in debugStructs)
            {
                switch (debugStruct)
                {
                    // Each info record replaces the InfoData set by an earlier one, so the last
                    // info record in input order is the one kept.
                    case FwTlvTypeDbgInfo dbgInfo:
                        // Name, domain and image type come from the record; TokenFlags and
                        // HostCommandId are filled in later by UpdateTokenFlags.
                        evdarenDbData.InfoData = new InfoData
                        {
                            Name = dbgInfo.DebugConfigName,
                            Domain = dbgInfo.DbgHeader.Domain,
                            ImageType = dbgInfo.ImageType
                        };
                        break;
                    // The two sizes are divided by MegaBytes and KiloBytes before they are stored,
                    // so the buffer holds them in those units rather than as read.
                    case FwTlvTypeDbgBufferAllocation dbgBuffer:
                        evdarenDbData.Buffers.Add(new EvdarenBuffer
                        {
                            Domain = dbgBuffer.DbgHeader.Domain,
                            AllocationId = dbgBuffer.AllocationId,
                            BufferLocation = dbgBuffer.BufferLocation,
                            RequestedBufferSize = dbgBuffer.RequestedBufferSize / MegaBytes,
                            MaxNumOfFragments = dbgBuffer.MaxNumOfFragments,
                            MinBufferSize = dbgBuffer.MinBufferSize / KiloBytes,
                            BufferId = NextId()
                        });
                        break;
                    case FwTlvTypeDbgHcmd dbgHcmd:
                        // Upper-case hex without leading zeros: 0xF6 gives "F6", 0x01 gives "1".
                        evdarenDbData.Commands.Add(new Command
                        {
                            Domain = dbgHcmd.DbgHeader.Domain,
                            TimePoint = dbgHcmd.TimePoint,
                            PeriodMsec = dbgHcmd.PeriodMsec,
                            Id = dbgHcmd.Id.ToString("X"),
                            GroupId = dbgHcmd.Group.ToString("X"),
                            SeqNum = dbgHcmd.SeqNum,
                            Data = dbgHcmd.CmdData,
                            CommandId = NextId()
                        });
                        break;
                    // The region id is kept as read; triggers and buffers find their regions by it
                    // after the loop.
                    case FwTlvTypeDbgRegion dbgRegion:
                        evdarenDbData.Regions.Add(new Region
                        {
                            Domain = dbgRegion.DbgHeader.Domain,
                            RegionId = dbgRegion.RegionId,
                            Type = (uint)dbgRegion.RegionType,
                            Name = dbgRegion.RegionName,
                            Configuration = ToRegionConfiguration(dbgRegion.RegionConfParams)
                        });
                        break;
                    case FwTlvTypeDbgTrigger dbgTrigger:
                        // ToTrigger decodes the policy and region masks, and its RegionIds drive
                        // the region-trigger maps built after the loop.
                        evdarenDbData.Triggers.Add(ToTrigger(dbgTrigger));
                        break;
                    // Addresses.Length / 2 counts whole pairs only: five words give the pairs (0,
                    // 1) and (2, 3), and the fifth word is not used.
                    case FwTlvTypeDbgConfigSet dbgConfigSet:
                        // The words after the offset are address/value pairs.
                        evdarenDbData.ConfigSets.Add(new ConfigSet
                        {
                            ConfigSetId = NextId(),
                            Domain = dbgConfigSet.DbgHeader.Domain,
                            TimePoint = dbgConfigSet.TimePoint,
                            ConfigSetType = dbgConfigSet.ConfigSetType,
                            AddressOffset = dbgConfigSet.AddressOffset.ToHexString(),
                            Addresses = Enumerable.Range(0, dbgConfigSet.Addresses.Length / 2)
                                .Select(pair => new AddressMap
                                {
                                    Address = dbgConfigSet.Addresses[2 * pair].ToHexString(),
                                    Value = dbgConfigSet.Addresses[2 * pair + 1].ToHexString()
                                }).ToList()
                        });
                        break;
                }
            }

            // The filter is turned into a list before AddRange, so each default region is checked
            // only against the regions read from the records. Two default regions with the same
            // id, neither of them in the records, are both added.
            evdarenDbData.Regions.AddRange(defaultRegions
                .Where(defaultRegion => evdarenDbData.Regions.All(region => region.RegionId != defaultRegion.RegionId))
                .ToList());

            // One map is made per trigger and per region whose id is in the trigger's RegionIds. A
            // trigger with ids 0 and 3, and regions 0, 1 and 3, gives the maps (0, trigger) and
            // (3, trigger). An id with no region gives no map, and regions sharing an id each get
            // one.
            foreach (var trigger in evdarenDbData.Triggers)
            {
                evdarenDbData.RegionTriggers.AddRange(evdarenDbData.Regions
                    .Where(region => trigger.RegionIds.Contains(region.RegionId))
                    .Select(region => new RegionTriggersMap { RegionId = region.RegionId, TriggerId = trigger.TriggerId }));
            }

            // A buffer is used by the first region whose DRAM allocation id is the buffer's.
            foreach (var buffer in evdarenDbData.Buffers)
            {
                // The path matches the shape ToRegionConfiguration writes for a DRAM region. The
                // null checks let regions with no configuration, or of another kind, fall through.
                // A buffer that no region points at gets no map.
                var dramRegion = evdarenDbData.Regions.FirstOrDefault(region =>
                    region.Configuration?["dramAllocationId"]?["dramAllocationId"]?.Value<uint>() == buffer.AllocationId);
                if (dramRegion != null)
                    evdarenDbData.Usniffers.Add(new UsnifferMap { RegionId = dramRegion.RegionId, BufferId = buffer.BufferId });
            }

            // This runs last, since the info record may follow the command that sets its token
            // flags.
            UpdateTokenFlags(evdarenDbData);
            return evdarenDbData;
        }

        /// <summary>
        /// The configuration keys the writer reads, one per region type; addresses as hex text.
        /// </summary>
        private static JObject ToRegionConfiguration(FwTlvTypeDbgRegionConfig config)
        {
            // The kinds are tried in a fixed order, and the first one present is the only key
            // written, so a config with both a DRAM allocation id and an output mask keeps only
            // dramAllocationId. A config with none of them gives an empty object.
            if (config.DramAllocationId.HasValue)
                return new JObject { ["dramAllocationId"] = new JObject { ["dramAllocationId"] = config.DramAllocationId.Value } };
            if (config.TlvOutputBitMask.HasValue)
                return new JObject { ["tlvOutputBitMask"] = new JObject { ["value"] = config.TlvOutputBitMask.Value } };
            if (config.DeviceAddr != null)
                return new JObject
                {
                    ["deviceAddr"] = new JObject
                    {
                        ["sizeInBytes"] = config.DeviceAddr.SizeInBytes,
                        ["addressOffset"] = config.DeviceAddr.AddressOffset.ToHexString(),
                        ["address"] = new JArray(config.DeviceAddr.Addresses.Select(address => address.ToHexString()))
                    }
                };
            if (config.InternalBuffer != null)
                return new JObject
                {
                    ["internalBuffer"] = new JObject
                    {
                        ["allocationId"] = config.InternalBuffer.AllocationId,
                        ["baseAddress"] = config.InternalBuffer.BaseAddress,
                        ["sizeInBytes"] = config.InternalBuffer.SizeInBytes
                    }
                };
            if (config.ErrorTable != null)
                return new JObject
                {
                    ["errorTable"] = new JObject
                    {
                        ["structVersion"] = config.ErrorTable.StructVersion,
                        ["baseAddress"] = config.ErrorTable.BaseAddress,
                        ["sizeInBytes"] = config.ErrorTable.SizeInBytes,
                        ["addressOffset"] = config.ErrorTable.AddressOffset
                    }
                };
            if (config.SpecialDeviceAddr != null)
                return new JObject
                {
                    ["specialDeviceAddr"] = new JObject
                    {
                        ["specialAddrType"] = config.SpecialDeviceAddr.SpecialAddrType,
                        ["specialStructVersion"] = config.SpecialDeviceAddr.SpecialStructVersion,
                        ["baseAddress"] = config.SpecialDeviceAddr.BaseAddress,
                        ["sizeInBytes"] = config.SpecialDeviceAddr.SizeInBytes,
                        ["addressOffset"] = config.SpecialDeviceAddr.AddressOffset
                    }
                };
            if (config.Fifos != null)
                return new JObject
                {
                    ["fifos"] = new JObject
                    {
                        ["fifosIds"] = new JArray(config.Fifos.FifoIds),
                        ["skipFifoDataExtraction"] = config.Fifos.SkipFifoDataExtraction,
                        ["addressOffset"] = config.Fifos.AddressOffset,
                        ["address"] = new JArray(config.Fifos.Addresses.Select(address => address.ToHexString()))
                    }
                };
            return new JObject();
        }

        /// <summary>
        /// Policy mask bits: 0 match on time point, 1 match on data, 8 to 10 override regions,
        /// parameters, data. Region mask bit n (mask 2 continues at 32) names region id n.
        /// </summary>
        private static Trigger ToTrigger(FwTlvTypeDbgTrigger dbgTrigger)
        {
            // Bit test on the policy mask: 0x103 sets bits 0, 1 and 8, which gives a time-point
            // match, a data match and a region override.
            bool IsPolicySet(int bit) => (dbgTrigger.TriggerPolicyMask >> bit & 1) == 1;
            // Mask 2 fills the upper 32 bits. The cast comes before the shift because, for a
            // 32-bit operand, C# takes the shift count mod 32 and would leave the value unshifted.
            // With mask 1 = 0x5 and mask 2 = 0x1 the set bits are 0, 2 and 32, so RegionIds is [0,
            // 2, 32].
            ulong regionsMask = (ulong)dbgTrigger.RegionsListMask2 << 32 | dbgTrigger.RegionsListMask1;

            return new Trigger
            {
                Domain = dbgTrigger.DbgHeader.Domain,
                TriggerId = NextId(),
                TimePoint = dbgTrigger.TimePoint,
                TriggerReason = dbgTrigger.TriggerReason,
                TriggerPolicyMask = dbgTrigger.TriggerPolicyMask,
                MatchPolicy = new MatchPolicy { IsTimePoint = IsPolicySet(0), IsData = IsPolicySet(1) },
                OverridePolicy = new OverridePolicy { IsRegions = IsPolicySet(8), IsParameters = IsPolicySet(9), IsData = IsPolicySet(10) },
                DumpDelayUsec = dbgTrigger.DumpDelayUsec,
                OccurrencesLimit = dbgTrigger.OccurrencesLimit,
                StopDumpLimit = dbgTrigger.StopDumpLimit,
                IgnoreConsecUsec = dbgTrigger.IgnoreConsecUsec,
                ResetFwMask = dbgTrigger.ResetFwMode,
                MultiDutTrigger = dbgTrigger.MultiDutTrigger,
                Data = dbgTrigger.Data.ToHexStringFlat(),
                RegionIds = Enumerable.Range(0, 64).Where(bit => (regionsMask >> bit & 1) == 1).Select(bit => (uint)bit).ToList()
            };
        }

        /// <summary>
        /// The F6 command (u32 type, token number, preset config flags, dynamic preset bits) gives
        /// the info its host command id and token flags; the last such command wins.
        /// </summary>
        private static void UpdateTokenFlags(EvdarenDbData evdarenDbData)
        {
            // Without an info record there is nowhere to put the flags, so matching commands are
            // ignored.
            if (evdarenDbData.InfoData == null)
                return;

            // Command ids are upper-case hex, so the match ignores case to find them whatever case
            // WifiFwDebugCommandId uses.
            foreach (var command in evdarenDbData.Commands.Where(command =>
                         command.Id.Equals(WifiFwDebugCommandId, StringComparison.InvariantCultureIgnoreCase)))
            {
                var tokenFlags = evdarenDbData.InfoData.TokenFlags;
                // The id is set before the length check, so a matching command too short to parse
                // still leaves TokenId at WifiFwDebugDbCommandId, with Config, Dynamic and
                // HostCommandId left untouched.
                tokenFlags.TokenId = WifiFwDebugDbCommandId;
                // The command's Data is hex text; it is turned back into bytes so that the struct
                // can be read from it.
                var rawData = command.Data.FromHexString().ToArray();
                if (rawData.Length < Marshal.SizeOf<LdbgTokenConfigCommand>())
                    continue;

                // The length check above keeps ParseAs from throwing on short data.
                var tokenConfigCommand = rawData.ParseAs<LdbgTokenConfigCommand>();
                // Config and Dynamic are rebuilt from the parsed bytes, each holding the names of
                // the bits that are set.
                tokenFlags.Config = GetFlagNames<ConfigModeFlagsBits>(tokenConfigCommand.PresetConfigFlags).ToList();
                tokenFlags.Dynamic = GetFlagNames<DynamicPresetBits>(tokenConfigCommand.DynamicPresetBitmask).ToList();
                tokenFlags.TokenId = tokenConfigCommand.TokenNumber;
                evdarenDbData.InfoData.HostCommandId = command.CommandId;
            }
        }

        /// <summary>
        /// The EnumName of every flag whose bit (the enum value) is set, in ascending bit order.
        /// </summary>
        private static IEnumerable<string> GetFlagNames<TEnumType>(byte flags) where TEnumType : Enum
        {
            // The byte is tested at each field's numeric value: flags 0b101, with fields of value
            // 0, 1 and 2, picks the fields of 0 and 2. A set bit whose field has no
            // EnumNameAttribute adds no name.
            return typeof(TEnumType).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(field => (flags >> Convert.ToInt32(field.GetValue(null)) & 1) == 1)
                .Select(field => field.GetCustomAttribute<EnumNameAttribute>()?.Name)
                .Where(name => name != null);
        }
    }
}
