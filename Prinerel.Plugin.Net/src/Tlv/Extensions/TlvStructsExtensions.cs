/*
 * Converts parsed firmware debug TLV structures into two forms: JSON objects that mirror each
 * TLV's fields, and an EvdarenDbData model. The JSON path starts with a header that holds the TLV
 * type from the struct's FwTlvTypeAttribute, and a type-specific overload then adds the debug
 * header and the remaining fields. The model path hands each TLV to a Handle method that appends
 * one record to the shared EvdarenDbData. Three passes then link buffers to regions and regions to
 * triggers, and decode a token config command into InfoData. These passes need every TLV to have
 * been handled first. Generated record ids come from one counter shared by all calls.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prinerel.Plugin.Net.Tlv.Binary.Data.WifiFw;
using Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb;
using Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.Address;
using Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.Buffers;
using Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.Commands;
using Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.ConfigSets;
using Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.Info;
using Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.Regions;
using Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.RegionTriggers;
using Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.Triggers;
using Prinerel.Plugin.Net.Tlv.Binary.Data.EvdarenDb.Usniffer;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types;
using Types.Extensions.Arrays;
using Types.Extensions.String;
using static System.Enum;
using static System.Reflection.CustomAttributeExtensions;

namespace Prinerel.Plugin.Net.Tlv.Extensions
{
    internal static partial class TlvStructsExtensions
    {
        /// <summary>
        /// Divisor that HandleBufferAllocation uses to turn MinBufferSize from bytes into
        /// kilobytes.
        /// </summary>
        internal static readonly uint KiloBytes = 1024;
        /// <summary>
        /// 1024 * 1024 = 1,048,576, the divisor that turns RequestedBufferSize from bytes into
        /// megabytes.
        /// </summary>
        internal static readonly uint MegaBytes = KiloBytes * KiloBytes;
        /// <summary>
        /// Compared, ignoring case, with Command.Id, which is the hex text HandleCommand builds
        /// from the command byte. A match marks the command that UpdateDbgInfo decodes.
        /// </summary>
        internal static readonly string WifiFwDebugCommandId = "f6";
        /// <summary>
        /// Token id that UpdateDbgInfo stores as soon as a matching command is found. It stays in
        /// place when the command's payload fails to parse.
        /// </summary>
        internal static readonly int WifiFwDebugDbCommandId = -2;
        /// <summary>
        /// Used once, when the type is initialized, to pick the starting point of the id counter.
        /// </summary>
        private static readonly System.Random IdRandom = new System.Random();
        private static readonly object IdRandomLock = new object();
        /// <summary>
        /// Shared by every conversion in the process and changed only inside NextId under
        /// IdRandomLock. Ids therefore keep rising across calls and are not reset per
        /// EvdarenDbData.
        /// </summary>
        private static int LastId = IdRandom.Next(0, 10064);

        /// <summary>
        /// Builds the header object first and then lets the matching overload add its fields. A
        /// struct of any type not listed in the switch comes back with only the header.
        /// </summary>
        internal static JObject ToJsonObject(this IFwTlvTypeStruct tlvTypeStruct)
        {
            JObject jObject = tlvTypeStruct.GetType()
                .GetCustomAttribute<FwTlvTypeAttribute>()
                .ToJsonObject();

            // Pattern matching picks the first case whose type fits, so a struct that matched two
            // listed types would take the earlier branch.
            switch (tlvTypeStruct)
            {
                case FwTlvTypeDbgBufferAllocation fwTlvTypeDbgBufferAllocation:
                    jObject = fwTlvTypeDbgBufferAllocation.ToJsonObject(jObject);
                    break;
                case FwTlvTypeDbgConfigSet fwTlvTypeDbgConfigSet:
                    jObject = fwTlvTypeDbgConfigSet.ToJsonObject(jObject);
                    break;
                case FwTlvTypeDbgHcmd fwTlvTypeDbgHcmd:
                    jObject = fwTlvTypeDbgHcmd.ToJsonObject(jObject);
                    break;
                case FwTlvTypeDbgInfo fwTlvTypeDbgInfo:
                    jObject = fwTlvTypeDbgInfo.ToJsonObject(jObject);
                    break;
                case FwTlvTypeDbgRegion fwTlvTypeDbgRegion:
                    jObject = fwTlvTypeDbgRegion.ToJsonObject(jObject);
                    break;
                case FwTlvTypeDbgTrigger fwTlvTypeDbgTrigger:
                    jObject = fwTlvTypeDbgTrigger.ToJsonObject(jObject);
                    break;
            }

            return jObject;
        }

        /// <summary>
        /// Produces {"header":{"type":n}}, with the TlvType enum written as its integer value
        /// rather than its name.
        /// </summary>
        internal static JObject ToJsonObject(this FwTlvTypeAttribute tlvType)
        {
            return new JObject
            {
                ["header"] = new JObject
                {
                    ["type"] = (int)tlvType.TlvType
                }
            };
        }

        /// <summary>
        /// Writes the debug header under its own "dbgHeader" key. It changes and returns the same
        /// object, so callers can chain it before adding their own keys.
        /// </summary>
        internal static JObject ToJsonObject(this FwTlvTypeDbgHeader dbgHeader, JObject jObject)
        {
            jObject["dbgHeader"] = new JObject
            {
                ["tlvDataVersion"] = dbgHeader.TlvDataVersion,
                ["domain"] = dbgHeader.Domain,
            };

            return jObject;
        }

        internal static JObject ToJsonObject(this FwTlvTypeDbgBufferAllocation tlvBufferAllocation, JObject jObject)
        {
            // Every type-specific overload starts by adding dbgHeader, so "dbgHeader" comes before
            // the type's own keys in the JSON.
            jObject = tlvBufferAllocation.DbgHeader.ToJsonObject(jObject);
            jObject["allocationId"] = tlvBufferAllocation.AllocationId;
            jObject["bufferLocation"] = tlvBufferAllocation.BufferLocation;
            jObject["requestedBufferSize"] = tlvBufferAllocation.RequestedBufferSize;
            jObject["maxNumOfFragments"] = tlvBufferAllocation.MaxNumOfFragments;
            jObject["minBufferSize"] = tlvBufferAllocation.MinBufferSize;
            return jObject;
        }

        internal static JObject ToJsonObject(this FwTlvTypeDbgConfigSet tlvTypeDbgConfigSet, JObject jObject)
        {
            jObject = tlvTypeDbgConfigSet.DbgHeader.ToJsonObject(jObject);
            jObject["timePoint"] = tlvTypeDbgConfigSet.TimePoint;
            jObject["configSetType"] = tlvTypeDbgConfigSet.ConfigSetType;
            jObject["addressOffset"] = tlvTypeDbgConfigSet.AddressOffset;
            // Addresses go out as one flat array here. HandleConfigSet splits the same array into
            // address and value pairs for the model.
            jObject["address"] = new JArray(tlvTypeDbgConfigSet.Addresses);
            return jObject;
        }

        internal static JObject ToJsonObject(this FwTlvTypeDbgHcmd tlvTypeDbgHcmd, JObject jObject)
        {
            jObject = tlvTypeDbgHcmd.DbgHeader.ToJsonObject(jObject);
            jObject["timePoint"] = tlvTypeDbgHcmd.TimePoint;
            jObject["periodMsec"] = tlvTypeDbgHcmd.PeriodMsec;
            // Id, group and sequence number are nested under "cmdHeader", while the command
            // payload sits at top level as "hcmd".
            jObject["cmdHeader"] = new JObject
            {
                ["id"] = tlvTypeDbgHcmd.Id,
                ["group"] = tlvTypeDbgHcmd.Group,
                ["seqNum"] = tlvTypeDbgHcmd.SeqNum
            };
            jObject["hcmd"] = tlvTypeDbgHcmd.CmdData;
            return jObject;
        }

        internal static JObject ToJsonObject(this FwTlvTypeDbgInfo tlvTypeDbgInfo, JObject jObject)
        {
            jObject = tlvTypeDbgInfo.DbgHeader.ToJsonObject(jObject);
            jObject["imageType"] = tlvTypeDbgInfo.ImageType;
            jObject["debugConfigName"] = tlvTypeDbgInfo.DebugConfigName;
            return jObject;
        }

        internal static JObject ToJsonObject(this FwTlvTypeDbgRegion tlvTypeDbgRegion, JObject jObject)
        {
            jObject = tlvTypeDbgRegion.DbgHeader.ToJsonObject(jObject);
            jObject["regionId"] = tlvTypeDbgRegion.RegionId;
            // Cast to int so the JSON holds the numeric region type instead of the enum name.
            jObject["regionType"] = (int) tlvTypeDbgRegion.RegionType;
            jObject["regionName"] = tlvTypeDbgRegion.RegionName;
            // Uses the config overload below, which writes at most one of the config kinds.
            jObject["regionConfParams"] = tlvTypeDbgRegion.RegionConfParams.ToJsonObject();

            return jObject;
        }


        /// <summary>
        /// The config kinds are tested in a fixed order, and only the first one present is written.
        /// A config with DramAllocationId set never shows its other fields even when they are
        /// present. If no kind is present, the result is an empty object.
        /// </summary>
        internal static JObject ToJsonObject(this FwTlvTypeDbgRegionConfig dbgRegionConfig)
        {
            var jObject = new JObject();
            if (dbgRegionConfig.DramAllocationId.HasValue)
            {
                jObject["dramAllocationId"] = dbgRegionConfig.DramAllocationId;
            }
            else if (dbgRegionConfig.TlvOutputBitMask.HasValue)
            {
                // Only two bits of the mask are read. Bit 2 gives dumpExternalEvdarenTLV and bit 0
                // gives dumpFwTlv. A mask of 5 gives true for both, and a mask of 4 gives true and
                // false.
                jObject["tlvOutputBitMask"] = new JObject
                {
                    ["dumpExternalEvdarenTLV"] = ((dbgRegionConfig.TlvOutputBitMask >> 2) & 1) == 1,
                    ["dumpFwTlv"] = (dbgRegionConfig.TlvOutputBitMask & 1) == 1
                };
            }
            else if (dbgRegionConfig.DeviceAddr != null)
            {
                jObject["deviceAddr"] = new JObject
                {
                    ["sizeInBytes"] = dbgRegionConfig.DeviceAddr.SizeInBytes,
                    ["addressOffset"] = dbgRegionConfig.DeviceAddr.AddressOffset,
                    ["address"] = new JArray(dbgRegionConfig.DeviceAddr.Addresses)
                };
            }
            else if (dbgRegionConfig.InternalBuffer != null)
            {
                jObject["internalBuffer"] = new JObject
                {
                    ["allocationId"] = dbgRegionConfig.InternalBuffer.AllocationId,
                    ["baseAddress"] = dbgRegionConfig.InternalBuffer.BaseAddress,
                    ["sizeInBytes"] = dbgRegionConfig.InternalBuffer.SizeInBytes,
                };
            }
            else if (dbgRegionConfig.ErrorTable != null)
            {
                jObject["errorTable"] = new JObject
                {
                    ["addressOffset"] = dbgRegionConfig.ErrorTable.AddressOffset,
                    ["baseAddress"] = dbgRegionConfig.ErrorTable.BaseAddress,
                    ["sizeInBytes"] = dbgRegionConfig.ErrorTable.SizeInBytes,
                    ["structVersion"] = dbgRegionConfig.ErrorTable.StructVersion,
                };
            }
            else if (dbgRegionConfig.Fifos != null)
            {
                // The JSON key is "fifosIds", and the consumer must read it under that exact
                // spelling.
                jObject["fifos"] = new JObject
                {
                    ["addressOffset"] = dbgRegionConfig.Fifos.AddressOffset,
                    ["fifosIds"] = new JArray(dbgRegionConfig.Fifos.FifoIds),
                    ["skipFifoDataExtraction"] = dbgRegionConfig.Fifos.SkipFifoDataExtraction,
                    ["address"] = new JArray(dbgRegionConfig.Fifos.Addresses)
                };
            }

            return jObject;
        }

        internal static JObject ToJsonObject(this FwTlvTypeDbgTrigger tlvTypeDbgTrigger, JObject jObject)
        {
            jObject = tlvTypeDbgTrigger.DbgHeader.ToJsonObject(jObject);
            jObject["timePoint"] = tlvTypeDbgTrigger.TimePoint;
            jObject["triggerReason"] = tlvTypeDbgTrigger.TriggerReason;
            jObject["triggerPolicyMask"] = tlvTypeDbgTrigger.TriggerPolicyMask;
            jObject["dumpDelayUsec"] = tlvTypeDbgTrigger.DumpDelayUsec;
            jObject["occurrencesLimit"] = tlvTypeDbgTrigger.OccurrencesLimit;
            jObject["stopDumpLimit"] = tlvTypeDbgTrigger.StopDumpLimit;
            jObject["ignoreConsecUsec"] = tlvTypeDbgTrigger.IgnoreConsecUsec;
            jObject["resetFwMask"] = tlvTypeDbgTrigger.ResetFwMode;
            jObject["multiDutTrigger"] = tlvTypeDbgTrigger.MultiDutTrigger;
            // The two region masks go out as a two-element array, Mask1 first. HandleTrigger
            // unpacks them bit by bit in the same order.
            jObject["regionsListMask"] = new JArray(new[]
                {tlvTypeDbgTrigger.RegionsListMask1, tlvTypeDbgTrigger.RegionsListMask2});
            return jObject;
        }

        /// <summary>
        /// Runs one pass that builds records, then the three linking passes. BindBuffers and
        /// BindRegionsToTriggers need every region, buffer and trigger to exist already.
        /// UpdateDbgInfo runs last so that a debug info TLV that comes after the token command
        /// cannot replace InfoData and lose the decoded token flags.
        /// </summary>
        internal static EvdarenDbData ToEvdarenDbData(this IEnumerable<IFwTlvTypeStruct> fwTlvTypeStructs)
        {
            var evdarenDbData = new EvdarenDbData();

            foreach (var fwTlvTypeStruct in fwTlvTypeStructs)
            {
                switch (fwTlvTypeStruct)
                {
                    case FwTlvTypeDbgBufferAllocation fwTlvTypeDbgBufferAllocation:
                        HandleBufferAllocation(ref evdarenDbData, fwTlvTypeDbgBufferAllocation);
                        break;
                    case FwTlvTypeDbgConfigSet fwTlvTypeDbgConfigSet:
                        HandleConfigSet(ref evdarenDbData, fwTlvTypeDbgConfigSet);
                        break;
                    case FwTlvTypeDbgHcmd fwTlvTypeDbgHcmd:
                        HandleCommand(ref evdarenDbData, fwTlvTypeDbgHcmd);
                        break;
                    case FwTlvTypeDbgInfo fwTlvTypeDbgInfo:
                        HandleDbgInfo(ref evdarenDbData, fwTlvTypeDbgInfo);
                        break;
                    case FwTlvTypeDbgRegion fwTlvTypeDbgRegion:
                        HandleRegion(ref evdarenDbData, fwTlvTypeDbgRegion);
                        break;
                    case FwTlvTypeDbgTrigger fwTlvTypeDbgTrigger:
                        HandleTrigger(ref evdarenDbData, fwTlvTypeDbgTrigger);
                        break;
                }
            }

            // Must run after all regions are added, since it searches them for each buffer's
            // allocation id.
            BindBuffers(ref evdarenDbData);
            BindRegionsToTriggers(ref evdarenDbData);
            // Goes last because HandleDbgInfo replaces InfoData with a new object whenever it
            // meets an info TLV.
            UpdateDbgInfo(ref evdarenDbData);
            return evdarenDbData;
        }

        /// <summary>
        /// Looks at every command. When more than one matches WifiFwDebugCommandId, each one
        /// overwrites the token fields, so the last command that parses wins.
        /// </summary>
        private static void UpdateDbgInfo(ref EvdarenDbData evdarenDbData)
        {
            foreach (var command in evdarenDbData.Commands)
            {
                if (command.Id.Equals(WifiFwDebugCommandId, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    // Creates InfoData when the TLVs held no info record, so the token fields
                    // always have an object to live in.
                    evdarenDbData.InfoData ??= new InfoData();
                    evdarenDbData.InfoData.TokenFlags.TokenId = WifiFwDebugDbCommandId;
                    var rawData = command.Data.FromHexString().ToArray();
                    // A payload that does not parse as LdbgTokenConfigCommand is skipped without
                    // an error. TokenId then stays at WifiFwDebugDbCommandId, and the flag lists
                    // and HostCommandId are left as they were.
                    try
                    {
                        var debugTokenConfigCommand = rawData.ParseAs<LdbgTokenConfigCommand>();

                        // Clearing happens only after a successful parse, so a later matching
                        // command replaces the flags of an earlier one instead of adding to them.
                        evdarenDbData.InfoData.TokenFlags.Config.Clear();
                        evdarenDbData.InfoData.TokenFlags.Dynamic.Clear();

                        // A BitArray built from an int array puts bit 0 of the value at index 0.
                        // Flags 0b101 set indices 0 and 2.
                        var bits = new System.Collections.BitArray(new[] { debugTokenConfigCommand.PresetConfigFlags });
                        evdarenDbData.InfoData.TokenFlags.Config.AddRange(GetNamesOfSetBits<ConfigModeFlagsBits>(bits));

                        var dynamicBits = new BitArray(new[] { debugTokenConfigCommand.DynamicPresetBitmask });
                        evdarenDbData.InfoData.TokenFlags.Dynamic.AddRange(GetNamesOfSetBits<DynamicPresetBits>(dynamicBits));

                        // Points InfoData at the generated CommandId of this command, not at its
                        // byte id.
                        evdarenDbData.InfoData.HostCommandId = command.CommandId;
                        evdarenDbData.InfoData.TokenFlags.TokenId = debugTokenConfigCommand.TokenNumber;
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
        }

        /// <summary>
        /// Maps each set bit index i to the enum member whose value equals i, not 1 &lt;&lt; i.
        /// Bits 0 and 2 look up members with values 0 and 2. A bit with no such member, or whose
        /// member has no EnumNameAttribute, is skipped. Results are lazy and come out in rising bit
        /// order.
        /// </summary>
        internal static IEnumerable<string> GetNamesOfSetBits<TEnumType>(System.Collections.BitArray bitArray)
            where TEnumType : System.Enum
        {
            for (var i = 0; i < bitArray.Length; ++i)
            {
                if (bitArray[i] && IsDefined(typeof(TEnumType), ToObject(typeof(TEnumType), i)))
                {
                    var enumVal = GetName(typeof(TEnumType), i);
                    var memInfo = typeof(TEnumType).GetField(enumVal);
                    if (memInfo == null) continue;
                    var name = memInfo.GetCustomAttribute<EnumNameAttribute>()?.Name;
                    if (name == null) continue;
                    yield return name;
                }
            }
        }

        /// <summary>
        /// Matches each trigger's bit-derived RegionIds against Region.TlvId, which is the id from
        /// the TLV. It then records the generated RegionId in the map.
        /// </summary>
        private static void BindRegionsToTriggers(ref EvdarenDbData evdarenDbData)
        {
            foreach (var trigger in evdarenDbData.Triggers)
            {
                foreach (var triggeredRegion in evdarenDbData.Regions.Where(region => trigger.RegionIds.Contains(region.TlvId)))
                {
                    // Adds TriggerId, which HandleTrigger sets to the trigger's TimePoint.
                    // Triggers that share a time point therefore add the same value more than
                    // once.
                    triggeredRegion.Triggers.Add(trigger.TriggerId);
                }
            }

            // Flattens every region's trigger list into one RegionTriggersMap row per pair, with
            // duplicates kept.
            foreach (var region in evdarenDbData.Regions)
            {
                foreach (var triggerTlvId in region.Triggers)
                {
                    evdarenDbData.RegionTriggers.Add(new RegionTriggersMap
                    {
                        TriggerId = triggerTlvId,
                        RegionId = region.RegionId
                    });
                }
            }
        }

        /// <summary>
        /// Each buffer links to at most one region, the first whose DRAM allocation id equals the
        /// buffer's AllocationId. Buffers with no such region get no Usniffer row.
        /// </summary>
        private static void BindBuffers(ref EvdarenDbData evdarenDbData)
        {
            foreach (var buffer in evdarenDbData.Buffers)
            {
                // Two "dramAllocationId" lookups are needed because HandleRegion wraps the config
                // object, which holds that key itself, under another "dramAllocationId" key.
                Region foundRegion = evdarenDbData.Regions
                    .FirstOrDefault(region =>
                        region.Configuration.ContainsKey("dramAllocationId")
                        && region.Configuration["dramAllocationId"]["dramAllocationId"].Value<uint>() ==
                        buffer.AllocationId);

                if (foundRegion != null)
                {
                    evdarenDbData.Usniffers.Add(new UsnifferMap
                    {
                        RegionId = foundRegion.RegionId,
                        BufferId = buffer.BufferId
                    });
                }
            }
        }

        /// <summary>
        /// Replaces InfoData outright, so with several info TLVs only the last one's name and
        /// domain remain.
        /// </summary>
        private static void HandleDbgInfo(ref EvdarenDbData evdarenDbData, FwTlvTypeDbgInfo fwTlvTypeDbgInfo)
        {
            evdarenDbData.InfoData = new InfoData
            {
                Name = fwTlvTypeDbgInfo.DebugConfigName,
                Domain = fwTlvTypeDbgInfo.DbgHeader.Domain
            };
        }

        private static void HandleRegion(ref EvdarenDbData evdarenDbData, FwTlvTypeDbgRegion fwTlvTypeDbgRegion)
        {
            var region = new Region
            {
                Domain = fwTlvTypeDbgRegion.DbgHeader.Domain,
                Name = fwTlvTypeDbgRegion.RegionName,
                Type = (uint)fwTlvTypeDbgRegion.RegionType,
                RegionId = NextId(),
                Configuration = fwTlvTypeDbgRegion.RegionConfParams.ToJsonObject(),
                TlvId = fwTlvTypeDbgRegion.RegionId
            };

            // Wrapping the DRAM case gives {"dramAllocationId":{"dramAllocationId":n}}, which is
            // the shape BindBuffers reads.
            if (fwTlvTypeDbgRegion.RegionConfParams.DramAllocationId.HasValue)
            {
                region.Configuration = new JObject
                {
                    ["dramAllocationId"] = region.Configuration
                };
            }

            evdarenDbData.Regions.Add(region);
        }

        private static void HandleBufferAllocation(ref EvdarenDbData evdarenDbData,
            FwTlvTypeDbgBufferAllocation fwTlvTypeDbgBufferAllocation)
        {
            var buffer = new EvdarenBuffer
            {
                Domain = fwTlvTypeDbgBufferAllocation.DbgHeader.Domain,
                AllocationId = fwTlvTypeDbgBufferAllocation.AllocationId,
                BufferLocation = fwTlvTypeDbgBufferAllocation.BufferLocation,
                RequestedBufferSize = fwTlvTypeDbgBufferAllocation.RequestedBufferSize / MegaBytes,
                MaxNumOfFragments = fwTlvTypeDbgBufferAllocation.MaxNumOfFragments,
                MinBufferSize = fwTlvTypeDbgBufferAllocation.MinBufferSize / KiloBytes,
                BufferId = NextId()
            };

            evdarenDbData.Buffers.Add(buffer);
        }

        private static void HandleCommand(ref EvdarenDbData evdarenDbData, FwTlvTypeDbgHcmd fwTlvTypeDbgHcmd)
        {
            // Turns one byte into flat hex without leading zeros. The byte 0x05 gives "05" and
            // then "5", while 0x1A stays "1A".
            string TrimStartZero(byte data)
            {
                var hex = new[]{data}.ToHexStringFlat();
                if (hex.StartsWith("0")) { hex = hex.TrimStart('0'); }
                return hex;
            }
            var command = new Command
            {
                Domain = fwTlvTypeDbgHcmd.DbgHeader.Domain,
                TimePoint = fwTlvTypeDbgHcmd.TimePoint,
                Id = TrimStartZero(fwTlvTypeDbgHcmd.Id),
                GroupId = TrimStartZero(fwTlvTypeDbgHcmd.Group),
                Data = fwTlvTypeDbgHcmd.CmdData,
                CommandId = NextId()
            };

            evdarenDbData.Commands.Add(command);
        }

        private static void HandleConfigSet(ref EvdarenDbData evdarenDbData, FwTlvTypeDbgConfigSet fwTlvTypeDbgConfigSet)
        {
            var configSet = new ConfigSet
            {
                Domain = fwTlvTypeDbgConfigSet.DbgHeader.Domain,
                AddressOffset = fwTlvTypeDbgConfigSet.AddressOffset,
                TimePoint = fwTlvTypeDbgConfigSet.TimePoint,
                ConfigSetType = fwTlvTypeDbgConfigSet.ConfigSetType,
                ConfigSetId = NextId(),
                Addresses = Enumerable.Range(0, fwTlvTypeDbgConfigSet.Addresses.Length / 2).Select(i => new AddressMap
                    { Address = fwTlvTypeDbgConfigSet.Addresses[2 * i], Value = fwTlvTypeDbgConfigSet.Addresses[2 * i + 1] }).ToList()
            };
            evdarenDbData.ConfigSets.Add(configSet);
        }

        private static void HandleTrigger(ref EvdarenDbData evdarenDbData, FwTlvTypeDbgTrigger fwTlvTypeDbgTrigger)
        {
            var trigger = new Trigger
            {
                Domain = fwTlvTypeDbgTrigger.DbgHeader.Domain,
                DumpDelayUsec = fwTlvTypeDbgTrigger.DumpDelayUsec,
                TriggerReason = fwTlvTypeDbgTrigger.TriggerReason,
                StopDumpLimit = fwTlvTypeDbgTrigger.StopDumpLimit,
                IgnoreConsecUsec = fwTlvTypeDbgTrigger.IgnoreConsecUsec,
                MultiDutTrigger = fwTlvTypeDbgTrigger.MultiDutTrigger,
                OccurrencesLimit = fwTlvTypeDbgTrigger.OccurrencesLimit,
                ResetFwMask = fwTlvTypeDbgTrigger.ResetFwMode,
                TimePoint = fwTlvTypeDbgTrigger.TimePoint,
                TriggerId = fwTlvTypeDbgTrigger.TimePoint
            };

            // BitConverter gives bytes in host order. On little-endian hosts, index i of the
            // BitArray is bit i of the mask.
            var triggerPolicyMaskBitArray = new System.Collections.BitArray(
                System.BitConverter.GetBytes(fwTlvTypeDbgTrigger.TriggerPolicyMask));

            // Bits 0 and 1 hold the match policy and bits 8 to 10 the override policy. A mask of
            // 0x0101 sets IsTimePoint and IsRegions only.
            trigger.MatchPolicy = new MatchPolicy
            {
                IsTimePoint = triggerPolicyMaskBitArray[0],
                IsData = triggerPolicyMaskBitArray[1]
            };

            trigger.OverridePolicy = new OverridePolicy
            {
                IsRegions = triggerPolicyMaskBitArray[8],
                IsParameters = triggerPolicyMaskBitArray[9],
                IsData = triggerPolicyMaskBitArray[10]
            };

            // The bytes of RegionsListMask1 come first, so their bits take the low indices and
            // RegionsListMask2 carries on after them. With 4-byte masks, bit 0 of RegionsListMask2
            // becomes region id 32.
            var regionsSelectMaskBitArray =
                new System.Collections.BitArray(System.BitConverter
                    .GetBytes(fwTlvTypeDbgTrigger.RegionsListMask1)
                    .Concat(System.BitConverter
                        .GetBytes(fwTlvTypeDbgTrigger.RegionsListMask2)).ToArray());

            // Each set bit index becomes a region id that BindRegionsToTriggers matches against
            // Region.TlvId.
            for (var i = 0; i < regionsSelectMaskBitArray.Length; i++)
            {
                if (regionsSelectMaskBitArray[i])
                {
                    trigger.RegionIds.Add((uint)i);
                }
            }

            // A null or empty payload is stored as an empty string and never as null. Otherwise
            // the bytes become one flat hex string.
            trigger.Data = fwTlvTypeDbgTrigger.Data == null || !fwTlvTypeDbgTrigger.Data.Any()
                ? string.Empty
                : fwTlvTypeDbgTrigger.Data.ToHexStringFlat();

            evdarenDbData.Triggers.Add(trigger);
        }

        /// <summary>
        /// Returns a value from 0 to 10063 inclusive: the one after the last, from a random start,
        /// so no two of 10064 ids in a row are the same. The lock keeps concurrent callers apart.
        /// </summary>
        private static uint NextId()
        {
            lock (IdRandomLock)
            {
                // The counter wraps around, so after 10063 the next id is 0. This is the only
                // place LastId changes.
                return (uint)(LastId = (LastId + 1) % 10064);
            }
        }
    }
}
