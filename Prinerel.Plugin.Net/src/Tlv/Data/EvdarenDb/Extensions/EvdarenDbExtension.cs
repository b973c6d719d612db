/*
 * Turns an EvdarenDB data object into one flat byte sequence of TLV records, and can also drop
 * duplicate entries from its lists. ToTlvData calls one handler per section in a fixed order:
 * buffers, debug info, commands, regions, triggers, then config sets. Each handler appends to the
 * same output list. Every record is a 4-byte type code, then a 4-byte int length, then a payload
 * that starts with TlvDataVersion. The payload is built in a separate scratch list so its length
 * is known before it is copied out. Integers go through BitConverter, so they take the machine's
 * byte order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Types.Extensions.String;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Address;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Buffers;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Commands;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.ConfigSets;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Info;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.RegionTriggers;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Regions;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Triggers;
using Prinerel.Plugin.Net.Tlv.Extensions;

namespace Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Extensions
{
    /// <summary>
    /// EvdarenDbData extensions
    /// </summary>
    internal static class EvdarenDbExtension
    {
        #region Consts

        /// <summary>
        /// Written as the first 4 bytes of every payload, and every record kind here carries this
        /// same value.
        /// </summary>
        private static readonly uint TlvDataVersion = 1;
        /// <summary>
        /// Size of the region configuration union. Fixed-size configurations are padded with zeros
        /// up to it, so a 4-byte dramAllocationId gets 12 zero bytes. The deviceAddr and fifos
        /// configurations are written at their own variable length instead.
        /// </summary>
        private static readonly int RegionConfigurationUnionMaxSizeInBytes = 16;
        #endregion

        #region Internal methods

        /// <summary>
        /// Converts all EvdarenDB data from Json to TLV.
        /// </summary>
        /// <param name="evdarenDbData">EvdarenDB data class</param>
        /// <returns>Enumerable byte object</returns>
        internal static IEnumerable<byte> ToTlvData(this EvdarenDbData evdarenDbData)
        {
            // All records go into this single list, so the order of the handler calls below sets
            // the order of sections in the output, and reordering them changes the byte layout.
            var retLst = new List<byte>();
            HandleEvdarenBuffers(retLst, evdarenDbData.Buffers);
            HandleDbgInfo(retLst, evdarenDbData.InfoData);
            HandleCommands(retLst, evdarenDbData.Commands);
            HandleRegion(retLst, evdarenDbData.Regions);
            // Triggers also need the region-trigger maps, because each trigger record lists its
            // regions as bitmasks built from them.
            HandleTrigger(retLst, evdarenDbData.Triggers, evdarenDbData.RegionTriggers);
            HandleConfigSet(retLst, evdarenDbData.ConfigSets);

            // The list itself is returned as an IEnumerable of bytes, so it is empty when no
            // handler wrote a record.
            return retLst;
        }

        /// <summary>
        /// Distincts all EvdarenDB data members.
        /// </summary>
        /// <returns>EvdarenDB data class with distinct data</returns>
        internal static EvdarenDbData Distinct(this EvdarenDbData evdarenDbData)
        {
            // Each list is replaced by a new list without duplicates, and what counts as a
            // duplicate rests on the element types' own equality. The same object is changed in
            // place and also returned, so the caller's reference already sees the result.
            evdarenDbData.Triggers = evdarenDbData.Triggers.Distinct().ToList();
            evdarenDbData.Buffers = evdarenDbData.Buffers.Distinct().ToList();
            evdarenDbData.RegionTriggers = evdarenDbData.RegionTriggers.Distinct().ToList();
            evdarenDbData.Regions = evdarenDbData.Regions.Distinct().ToList();
            evdarenDbData.Commands = evdarenDbData.Commands.Distinct().ToList();
            // Usniffers is de-duplicated here, though ToTlvData writes no record from it.
            evdarenDbData.Usniffers = evdarenDbData.Usniffers.Distinct().ToList();
            evdarenDbData.ConfigSets = evdarenDbData.ConfigSets.Distinct().ToList();
            return evdarenDbData;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Handle config-set
        /// </summary>
        /// <param name="retLst">Evdaren data list</param>
        /// <param name="configSets">Evdaren config-sets</param>
        private static void HandleConfigSet(List<byte> retLst, List<ConfigSet> configSets)
        {
            // With no config sets nothing at all is written for this section, not even an empty
            // header.
            if (!configSets.Any()) return;

            // Scratch payload buffer shared by every iteration. It is cleared after each record,
            // so one record's bytes and length never carry into the next.
            var dataLst = new List<byte>();
            configSets.ForEach(configSet =>
            {
                // The type code goes straight into the output before the payload is built, so it
                // lands ahead of the length written below.
                retLst.AddRange(BitConverter.GetBytes((uint) TlvStructTypes.ConfigSetType));
                dataLst.AddRange(BitConverter.GetBytes(TlvDataVersion));
                dataLst.AddRange(BitConverter.GetBytes(configSet.Domain));
                dataLst.AddRange(BitConverter.GetBytes(configSet.TimePoint));
                dataLst.AddRange(BitConverter.GetBytes(configSet.ConfigSetType));
                // The address offset and each address/value pair go through ToUint and are written
                // as 4-byte values, with the pairs back to back. The payload therefore grows by 8
                // bytes per address entry.
                dataLst.AddRange(BitConverter.GetBytes(configSet.AddressOffset.ToUint()));
                dataLst.AddRange(configSet
                    .Addresses.SelectMany(addressMap =>
                        BitConverter.GetBytes(addressMap.Address.ToUint()).Concat(
                            BitConverter.GetBytes(addressMap.Value.ToUint()))));

                // The length counts only the payload, from the version onward, and not the type
                // and length fields themselves.
                retLst.AddRange(BitConverter.GetBytes(dataLst.Count));
                retLst.AddRange(dataLst);
                dataLst.Clear();
            });
        }

        ///<summary>
        /// Handle trigger type
        ///</summary>
        ///<param name="retLst">Evdaren data list</param>
        ///<param name="triggers">Evdaren triggers</param>
        ///<param name="regionTriggersMaps">Evdaren regions triggers map</param>
        internal static void HandleTrigger(List<byte> retLst, List<Trigger> triggers,
            List<RegionTriggersMap> regionTriggersMaps)
        {
            if (!triggers.Any()) return;

            // Scratch payload shared across triggers and cleared after each record, as in the
            // other list handlers.
            var dataLst = new List<byte>();
            triggers.ForEach(trigger =>
            {
                retLst.AddRange(BitConverter.GetBytes((uint) TlvStructTypes.TriggerType));
                dataLst.AddRange(BitConverter.GetBytes(TlvDataVersion));
                dataLst.AddRange(BitConverter.GetBytes(trigger.Domain));
                dataLst.AddRange(BitConverter.GetBytes(trigger.TimePoint));
                dataLst.AddRange(BitConverter.GetBytes(trigger.TriggerReason));
                // The policy flags are ORed into the trigger's existing TriggerPolicyMask and
                // stored back on the trigger object, so any bits already set stay set. Bit 0 is
                // the timepoint match and bit 1 the data match, while bits 8, 9 and 10 are the
                // region, parameter and data overrides. Example: a zero mask with IsTimePoint and
                // OverridePolicy.IsRegions true gives 0x101.
                trigger.TriggerPolicyMask |= Convert.ToUInt32(trigger.MatchPolicy.IsTimePoint);
                trigger.TriggerPolicyMask |= Convert.ToUInt32(trigger.MatchPolicy.IsData) << 1;
                trigger.TriggerPolicyMask |= Convert.ToUInt32(trigger.OverridePolicy.IsRegions) << 8;
                trigger.TriggerPolicyMask |= Convert.ToUInt32(trigger.OverridePolicy.IsParameters) << 9;
                trigger.TriggerPolicyMask |= Convert.ToUInt32(trigger.OverridePolicy.IsData) << 10;
                dataLst.AddRange(BitConverter.GetBytes(trigger.TriggerPolicyMask));
                dataLst.AddRange(BitConverter.GetBytes(trigger.DumpDelayUsec));
                dataLst.AddRange(BitConverter.GetBytes(trigger.OccurrencesLimit));
                dataLst.AddRange(BitConverter.GetBytes(trigger.StopDumpLimit));
                dataLst.AddRange(BitConverter.GetBytes(trigger.IgnoreConsecUsec));
                dataLst.AddRange(BitConverter.GetBytes(trigger.ResetFwMask));
                dataLst.AddRange(BitConverter.GetBytes(trigger.MultiDutTrigger));
                // Two 32-bit masks cover region ids 0 to 63, one bit per id.
                uint regionsListMask1 = 0, regionsListMask2 = 0;
                // Only maps that belong to this trigger count. Their region ids are masked with
                // RegionIdMask and de-duplicated before any bit is set.
                var regions = regionTriggersMaps
                    .Where(map => map.TriggerId == trigger.TriggerId)
                    .Select(map => map.RegionId & TlvStructsExtensions.RegionIdMask).Distinct().ToList();

                regions.ForEach(regionId =>
                {
                    // Ids 0 to 31 set bits in the first mask and ids 32 to 63 in the second, while
                    // larger ids are dropped without error. Example: ids 3 and 40 give mask1 = 0x8
                    // and mask2 = 0x100.
                    if (regionId < 32)
                        regionsListMask1 |= (uint) (1 << (int) regionId);
                    else if (regionId <= 63)
                        regionsListMask2 |= (uint) (1 << ((int) regionId - 32));
                });
                dataLst.AddRange(BitConverter.GetBytes(regionsListMask1));
                dataLst.AddRange(BitConverter.GetBytes(regionsListMask2));
                // The trigger data follows as hex-decoded bytes of varying length, or nothing when
                // it is empty.
                dataLst.AddRange(GetDataFromString(trigger.Data));

                retLst.AddRange(BitConverter.GetBytes(dataLst.Count));
                retLst.AddRange(dataLst);
                dataLst.Clear();
            });
        }

        /// <summary>
        /// Handle region type
        /// </summary>
        /// <param name="retLst">Evdaren data list</param>
        /// <param name="regions">Evdaren regions list</param>
        internal static void HandleRegion(List<byte> retLst, List<Region> regions)
        {
            if (!regions.Any()) return;

            // Scratch list reused across regions and cleared after each record. A skipped region
            // returns before writing anything, so no bytes leak into the next one.
            var dataLst = new List<byte>();
            regions.ForEach(region =>
            {
                // Regions with ids below 50 produce no record at all; only ids of 50 and above are
                // serialized.
                const uint maxInternalRegionId = 50;
                if (region.RegionId < maxInternalRegionId) return;

                retLst.AddRange(BitConverter.GetBytes((uint) TlvStructTypes.RegionType));
                dataLst.AddRange(BitConverter.GetBytes(TlvDataVersion));
                dataLst.AddRange(BitConverter.GetBytes(region.Domain));
                dataLst.AddRange(BitConverter.GetBytes(region.RegionId));
                dataLst.AddRange(BitConverter.GetBytes(region.Type));
                // The name field is the name's UTF-8 bytes cut or padded with NULs to 32 bytes, so
                // a longer or non-ASCII name keeps the record's layout.
                dataLst.AddRange(Encoding.UTF8.GetBytes(region.Name).Concat(new byte[32]).Take(32));

                // Exactly one configuration shape is written, chosen by the first key present in
                // this order. A region carrying several of these keys serializes only the earliest
                // one. Fixed-size shapes fill the 16-byte union exactly or are padded up to it.
                if (region.Configuration.ContainsKey("dramAllocationId"))
                {
                    // The value is an object that repeats the dramAllocationId key, and the id is
                    // read from that inner property.
                    var dramAllocationId = region.Configuration["dramAllocationId"];
                    var regId = dramAllocationId["dramAllocationId"].Value<uint>();
                    var regionBytes = BitConverter.GetBytes(regId);
                    dataLst.AddRange(regionBytes);
                    AddZeroPadding(dataLst, RegionConfigurationUnionMaxSizeInBytes-regionBytes.Length);
                }
                else if (region.Configuration.ContainsKey("tlvOutputBitMask"))
                {
                    // Only the inner "value" property is used, written as 4 bytes followed by 12
                    // zero bytes.
                    var outputBitMask = region.Configuration["tlvOutputBitMask"];
                    var bitMask= outputBitMask["value"].Value<uint>();
                    var regionBytes = BitConverter.GetBytes(bitMask);
                    dataLst.AddRange(regionBytes);
                    AddZeroPadding(dataLst, RegionConfigurationUnionMaxSizeInBytes - regionBytes.Length);
                }
                else if (region.Configuration.ContainsKey("deviceAddr"))
                {
                    var deviceAddr = region.Configuration["deviceAddr"];
                    // Unlike the other shapes, addressOffset and each address here are strings
                    // converted by ToUint rather than numeric JSON values. Example: a size, an
                    // offset and three addresses give 8 + 12 = 20 bytes, not the 16 of the fixed
                    // shapes.
                    var sizeInBytes = deviceAddr["sizeInBytes"].Value<uint>();
                    dataLst.AddRange(BitConverter.GetBytes(sizeInBytes));
                    var addressOffset = deviceAddr["addressOffset"].Value<string>().ToUint();
                    dataLst.AddRange(BitConverter.GetBytes(addressOffset));
                    // Size (4) and offset (4) are followed by the addresses, 4 bytes each, where
                    // the reader takes them, so this record has variable length.
                    var addresses = deviceAddr["address"].Value<JArray>();
                    dataLst.AddRange(addresses.SelectMany(address =>
                    {
                        var addr = address.Value<string>(); 
                        return BitConverter.GetBytes(addr.ToUint());
                    }));
                }
                else if (region.Configuration.ContainsKey("internalBuffer"))
                {
                    // allocationId, baseAddress and sizeInBytes take 12 bytes, and 4 zero bytes
                    // bring this shape to the 16-byte union.
                    var internalBuffer = region.Configuration["internalBuffer"];
                    var bufferId = internalBuffer["allocationId"].Value<uint>();
                    dataLst.AddRange(BitConverter.GetBytes(bufferId));
                    var baseAddress = internalBuffer["baseAddress"].Value<uint>();
                    dataLst.AddRange(BitConverter.GetBytes(baseAddress));
                    var sizeInBytes = internalBuffer["sizeInBytes"].Value<uint>();
                    dataLst.AddRange(BitConverter.GetBytes(sizeInBytes));
                    AddZeroPadding(dataLst,4);
                }
                else if (region.Configuration.ContainsKey("errorTable"))
                {
                    // Four 4-byte fields fill the 16-byte union exactly, so no padding follows.
                    var errorTable = region.Configuration["errorTable"];
                    var structVersion = errorTable["structVersion"].Value<uint>();
                    dataLst.AddRange(BitConverter.GetBytes(structVersion));
                    var baseAddress = errorTable["baseAddress"].Value<uint>();
                    dataLst.AddRange(BitConverter.GetBytes(baseAddress));
                    var sizeInBytes = errorTable["sizeInBytes"].Value<uint>();
                    dataLst.AddRange(BitConverter.GetBytes(sizeInBytes));
                    var addressOffset = errorTable["addressOffset"].Value<uint>();
                    dataLst.AddRange(BitConverter.GetBytes(addressOffset));
                }
                else if (region.Configuration.ContainsKey("specialDeviceAddr"))
                {
                    var specialDeviceAddr = region.Configuration["specialDeviceAddr"];
                    // specialAddrType and specialStructVersion are read as ushort, so each takes 2
                    // bytes. With the three uint fields that follow, the total is 2 + 2 + 4 + 4 +
                    // 4 = 16.
                    var specialAddrType = specialDeviceAddr["specialAddrType"].Value<ushort>();
                    dataLst.AddRange(BitConverter.GetBytes(specialAddrType));
                    var specialStructVersion = specialDeviceAddr["specialStructVersion"].Value<ushort>();
                    dataLst.AddRange(BitConverter.GetBytes(specialStructVersion));
                    var baseAddress = specialDeviceAddr["baseAddress"].Value<uint>();
                    dataLst.AddRange(BitConverter.GetBytes(baseAddress));
                    var sizeInBytes = specialDeviceAddr["sizeInBytes"].Value<uint>();
                    dataLst.AddRange(BitConverter.GetBytes(sizeInBytes));
                    var addressOffset = specialDeviceAddr["addressOffset"].Value<uint>();
                    dataLst.AddRange(BitConverter.GetBytes(addressOffset));
                }
                else if (region.Configuration.ContainsKey("fifos"))
                {
                    var fifos = region.Configuration["fifos"];
                    var fifosIds = fifos["fifosIds"];
                    // The null check lets the input give either a fifosIds array, written as 4
                    // bytes per id, or the pair fifosId0 and fifosId1.
                    if (!(fifosIds is null))
                    {
                        var ids = fifosIds.Value<JArray>();
                        dataLst.AddRange(ids.SelectMany(id => BitConverter.GetBytes(id.Value<uint>())));
                    }
                    else
                    {
                        var fifosId0 = fifos["fifosId0"].Value<uint>();
                        dataLst.AddRange(BitConverter.GetBytes(fifosId0));
                        var fifosId1 = fifos["fifosId1"].Value<uint>();
                        dataLst.AddRange(BitConverter.GetBytes(fifosId1));
                    }
                    // skipFifoDataExtraction and addressOffset are numeric JSON values, but the
                    // trailing addresses are strings converted by ToUint at 4 bytes each. This
                    // record's length therefore varies with the number of ids and addresses.
                    var skipFifoDataExtraction = fifos["skipFifoDataExtraction"].Value<uint>();
                    dataLst.AddRange(BitConverter.GetBytes(skipFifoDataExtraction));
                    var baseAddress = fifos["addressOffset"].Value<uint>();
                    dataLst.AddRange(BitConverter.GetBytes(baseAddress));
                    var addresses = fifos["address"].Value<JArray>();
                    dataLst.AddRange(addresses.SelectMany(add => BitConverter.GetBytes(add.Value<string>().ToUint())));
                }
                else
                {
                    // A region with no recognised configuration key still gets a 16-byte all-zero
                    // union, which keeps the fixed part of the layout.
                    AddZeroPadding(dataLst, RegionConfigurationUnionMaxSizeInBytes);
                }
                // The length is taken after the union is written, so the variable deviceAddr and
                // fifos sizes are recorded correctly.
                retLst.AddRange(BitConverter.GetBytes(dataLst.Count));
                retLst.AddRange(dataLst);
                dataLst.Clear();
            });
        }

        /// <summary>
        /// Handle commands type
        /// </summary>
        /// <param name="retLst">Evdaren data list</param>
        /// <param name="commands">Evdaren commands list</param>
        private static void HandleCommands(List<byte> retLst, List<Command> commands)
        {
            if (!commands.Any()) return;

            var dataLst = new List<byte>();
            commands.ForEach(command =>
            {
                retLst.AddRange(BitConverter.GetBytes((uint) TlvStructTypes.CommandType));
                dataLst.AddRange(BitConverter.GetBytes(TlvDataVersion));
                dataLst.AddRange(BitConverter.GetBytes(command.Domain));
                dataLst.AddRange(BitConverter.GetBytes(command.TimePoint));
                dataLst.AddRange(BitConverter.GetBytes(command.PeriodMsec));
                // Id, GroupId and Data are hex strings decoded to raw bytes with no length of
                // their own. An empty or null one contributes nothing, so the position of each
                // later field shifts with the lengths before it.
                dataLst.AddRange(GetDataFromString(command.Id));
                dataLst.AddRange(GetDataFromString(command.GroupId));
                dataLst.AddRange(BitConverter.GetBytes(command.SeqNum));
                dataLst.AddRange(GetDataFromString(command.Data));

                retLst.AddRange(BitConverter.GetBytes(dataLst.Count));
                retLst.AddRange(dataLst);
                dataLst.Clear();
            });
        }

        /// <summary>
        /// Handle Debug Info
        /// </summary>
        /// <param name="retLst">Evdaren data list</param>
        /// <param name="infoData">Debug info data</param>
        private static void HandleDbgInfo(List<byte> retLst, InfoData infoData)
        {
            // A null info object writes no record. Unlike the list sections, this section holds at
            // most one record.
            if (infoData is null) return;
            const int nameMaxBytesSize = 64;
            retLst.AddRange(BitConverter.GetBytes((uint) TlvStructTypes.InfoType));
            // A local scratch list is enough here since only one record is built, so no clearing
            // is needed.
            var dataLst = new List<byte>();
            dataLst.AddRange(BitConverter.GetBytes(TlvDataVersion));
            dataLst.AddRange(BitConverter.GetBytes(infoData.Domain));
            dataLst.AddRange(BitConverter.GetBytes(infoData.ImageType));
            // As with region names, the name's UTF-8 bytes are cut or padded with NULs to 64 bytes.
            dataLst.AddRange(Encoding.UTF8.GetBytes(infoData.Name).Concat(new byte[nameMaxBytesSize]).Take(nameMaxBytesSize));

            // The length covers the version, domain, image type and the 64-byte name.
            retLst.AddRange(BitConverter.GetBytes(dataLst.Count));
            retLst.AddRange(dataLst);
        }

        /// <summary>
        /// Handle EvdarenBuffers data
        /// </summary>
        /// <param name="retLst">Evdaren data list</param>
        /// <param name="buffers">Evdaren buffers list</param>
        private static void HandleEvdarenBuffers(List<byte> retLst, List<EvdarenBuffer> buffers)
        {
            if (!buffers.Any()) return;

            // Scratch payload shared across buffers and cleared after each record.
            var dataLst = new List<byte>();
            buffers.ForEach(evdarenBuffer =>
            {
                retLst.AddRange(BitConverter.GetBytes((uint) TlvStructTypes.EvdarenBufferType));
                dataLst.AddRange(BitConverter.GetBytes(TlvDataVersion));
                dataLst.AddRange(BitConverter.GetBytes(evdarenBuffer.Domain));
                dataLst.AddRange(BitConverter.GetBytes(evdarenBuffer.AllocationId));
                dataLst.AddRange(BitConverter.GetBytes(evdarenBuffer.BufferLocation));
                // The requested size is multiplied by MegaBytes and the minimum size by KiloBytes,
                // both from TlvStructsExtensions. The record therefore holds the scaled values
                // rather than the numbers given in the input, and the byte width follows the type
                // of each product.
                dataLst.AddRange(BitConverter.GetBytes(evdarenBuffer.RequestedBufferSize * TlvStructsExtensions.MegaBytes));
                dataLst.AddRange(BitConverter.GetBytes(evdarenBuffer.MaxNumOfFragments));
                dataLst.AddRange(BitConverter.GetBytes(evdarenBuffer.MinBufferSize * TlvStructsExtensions.KiloBytes));

                retLst.AddRange(BitConverter.GetBytes(dataLst.Count));
                retLst.AddRange(dataLst);
                dataLst.Clear();
            });
        }


        /// <summary>
        /// Gets a bytes list from string.
        /// </summary>
        /// <param name="data">String data</param>
        /// <returns>Bytes list</returns>
        private static IEnumerable<byte> GetDataFromString(string data)
        {
            // Null and empty strings both give no bytes, so callers can append optional fields
            // without checking them first.
            if (string.IsNullOrEmpty(data)) return Enumerable.Empty<byte>();
            // A single hex digit is padded to a full byte, so "7" becomes "07" and decodes to
            // 0x07. Longer strings are passed to FromHexString as they are.
            if (data.Length == 1) data = data.PadLeft(2, '0');
            return data.FromHexString();
        }

        #endregion

        /// <summary>
        /// Appends alignCount zero bytes to the list. A count of zero or less adds nothing, because
        /// the loop never runs.
        /// </summary>
        internal static void AddZeroPadding(List<byte> dataList, int alignCount)
        {
            for (var i = 0; i < alignCount; i++)
                dataList.Add(0);
        }
    }
}
