/*
 * Turns the data chunks of one firmware debug region into a typed region object. ToFwRegionInfo is
 * the only public entry point. It checks that the header's format version, six or seven, matches
 * the version attribute of every chunk type, then a per-version switch on the header's region type
 * picks one private parser. Each parser joins or walks the chunk payloads as 32-bit words read
 * with BitConverter. Version seven also handles notification, PCI IOSF and special-device-memory
 * regions, and the last of these re-dispatches to the FIFO-config, error-table or memory parsers.
 * Empty input, mismatched versions and unknown region types yield null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Chunk;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Header;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Lmac.DebugInfo;
using Evdaren.Data.Defs;
using Evdaren.Data.Dbg;
using Evdaren.Data.ErrorTable.Provider;
using Evdaren.Data.ErrorTable.Versions;
using Evdaren.Data.ErrorTable;
using Evdaren.Data.Fifo;
using Evdaren.Data.Map;
using Evdaren.Data.Memory;
using Evdaren.Data.Memory.Special;
using Evdaren.Data.Memory.Special.Defs;
using Evdaren.Data.Notification;
using Evdaren.Data.Pci.Data;
using Evdaren.Data.Pci;
using Evdaren.Data.Region;


// ReSharper disable once CheckNamespace
namespace Etw.Core.Api.Extensions.Data.FwData.VersionSix
{
    public static class FwDataChunkExtensions
    {
        /// <summary>
        /// ChunkIndex value that marks a leading 12-byte DBGM header chunk in GetFwDbgmRegion; any
        /// other index, or another size, means the first chunk is ordinary data.
        /// </summary>
        internal static readonly uint DbgmHeaderToken = 0xAA;

        public static IFwRegionData ToFwRegionInfo(this IEnumerable<FwDataChunk> chunks, FwRegionHeaderData headerData)
        {
            // True only when the EventTypeAttribute of every chunk's runtime type reports the
            // given version, so chunks of different versions never reach the same parser.
            bool ChunksEqualToVersion(int version)
            {
                return chunks.All(chunk => chunk.GetType().GetCustomAttribute<WiFi.Data.FwData.General.Attributes.EventTypeAttribute>().Version == version);
            }

            // An empty sequence returns null, and so does a header version that differs from the
            // chunks' version.
            if (chunks.Any())
            {
                if (headerData.IsVersionSix() && ChunksEqualToVersion(6))
                {
                    return chunks.ToFwRegionDataVersionSix(headerData);
                }
                if (headerData.IsVersionSeven() && ChunksEqualToVersion(7))
                {
                    return chunks.ToFwRegionDataVersionSeven(headerData);
                }
            }

            return null;
        }

        /// <summary>
        /// Maps version-six region type codes onto parsers. Both memory cases pass the header's
        /// RegionId on as the memory type, and the three periphery types share one map parser.
        /// </summary>
        private static IFwRegionData ToFwRegionDataVersionSix(this IEnumerable<FwDataChunk> chunks, FwRegionHeaderData headerData)
        {
            switch ((WiFi.Data.FwData.VersionSix.Region.Defs.FwDbgRegionTypesVersionSix)headerData.EvdarenHeader.RegionType)
            {
                case WiFi.Data.FwData.VersionSix.Region.Defs.FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeDeviceMemory:
                    return chunks.GetFwMemoryRegion<FwMemoryRegionData>((uint)headerData.EvdarenHeader.RegionId);
                case WiFi.Data.FwData.VersionSix.Region.Defs.FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeVm:
                    return chunks.GetFwMemoryRegion<FwVirtualMemoryRegionData>((uint)headerData.EvdarenHeader.RegionId);
                case WiFi.Data.FwData.VersionSix.Region.Defs.FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeDevicePeripheryMac:
                case WiFi.Data.FwData.VersionSix.Region.Defs.FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeDevicePeripheryPhy:
                case WiFi.Data.FwData.VersionSix.Region.Defs.FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeDevicePeripheryAux:
                    return chunks.GetFwMapRegionPeriph();
                case WiFi.Data.FwData.VersionSix.Region.Defs.FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeCsr:
                    return chunks.GetFwMapRegionCsr();
                case WiFi.Data.FwData.VersionSix.Region.Defs.FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeDramBuffer:
                case WiFi.Data.FwData.VersionSix.Region.Defs.FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeDramImr:
                case WiFi.Data.FwData.VersionSix.Region.Defs.FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeInternalBuffer:
                    return chunks.GetFwDbgmRegion();
                case WiFi.Data.FwData.VersionSix.Region.Defs.FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeDeviceTxFifo:
                    return chunks.GetFwTxFifoRegion();
                case WiFi.Data.FwData.VersionSix.Region.Defs.FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeDeviceRxFifo:
                    return chunks.GetFwRxFifoRegion();
                case WiFi.Data.FwData.VersionSix.Region.Defs.FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeLmacErrorTable:
                    return chunks.GetFwErrorTableRegion<LmacErrorTableVersion4>();
                case WiFi.Data.FwData.VersionSix.Region.Defs.FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeUmacErrorTable:
                    return chunks.GetFwErrorTableRegion<UmacErrorTableVersion2>();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Same dispatch as version six over the version-seven type codes, plus three extra region
        /// kinds: notification, PCI IOSF and special device memory.
        /// </summary>
        private static IFwRegionData ToFwRegionDataVersionSeven(this IEnumerable<FwDataChunk> chunks, FwRegionHeaderData headerData)
        {
            switch ((FwEvdarenDbgRegionTypes)headerData.EvdarenHeader.RegionType)
            {
                case FwEvdarenDbgRegionTypes.FwEvdarenDebugRegionTypeDeviceMemory:
                    return chunks.GetFwMemoryRegion<FwMemoryRegionData>((uint)headerData.EvdarenHeader.RegionId);
                case FwEvdarenDbgRegionTypes.FwEvdarenDebugRegionTypeVm:
                    return chunks.GetFwMemoryRegion<FwVirtualMemoryRegionData>((uint)headerData.EvdarenHeader.RegionId);
                case FwEvdarenDbgRegionTypes.FwEvdarenDebugRegionTypeDevicePeripheryMac:
                case FwEvdarenDbgRegionTypes.FwEvdarenDebugRegionTypeDevicePeripheryPhy:
                case FwEvdarenDbgRegionTypes.FwEvdarenDebugRegionTypeDevicePeripheryAux:
                    return chunks.GetFwMapRegionPeriph();
                case FwEvdarenDbgRegionTypes.FwEvdarenDebugRegionTypeCsr:
                    return chunks.GetFwMapRegionCsr();
                case FwEvdarenDbgRegionTypes.FwEvdarenDebugRegionTypeDramBuffer:
                case FwEvdarenDbgRegionTypes.FwEvdarenDebugRegionTypeDramImr:
                case FwEvdarenDbgRegionTypes.FwEvdarenDebugRegionTypeInternalBuffer:
                    return chunks.GetFwDbgmRegion();
                case FwEvdarenDbgRegionTypes.FwEvdarenDebugRegionTypeDeviceTxFifo:
                    return chunks.GetFwTxFifoRegion();
                case FwEvdarenDbgRegionTypes.FwEvdarenDebugRegionTypeDeviceRxFifo:
                    return chunks.GetFwRxFifoRegion();
                case FwEvdarenDbgRegionTypes.FwEvdarenDebugRegionTypeLmacErrorTable:
                    return chunks.GetFwErrorTableRegion<LmacErrorTableVersion4>();
                case FwEvdarenDbgRegionTypes.FwEvdarenDebugRegionTypeUmacErrorTable:
                    return chunks.GetFwErrorTableRegion<UmacErrorTableVersion2>();
                case FwEvdarenDbgRegionTypes.FwEvdarenDebugRegionTypeNotification:
                    return chunks.GetFwNotificationRegion();
                case FwEvdarenDbgRegionTypes.FwEvdarenDebugRegionTypePciIOsf:
                    return chunks.GetPciIOsfRegion();
                case FwEvdarenDbgRegionTypes.FwEvdarenDebugRegionTypeSpecialDeviceMemory:
                    return headerData.EvdarenHeader.GetRegionFromSpecialDeviceMemory(chunks);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Expects exactly two chunks. The first holds a SpecialDeviceMemoryData descriptor saying
        /// what the region is, and the second holds the payload. Any other count returns null.
        /// </summary>
        private static IFwRegionData GetRegionFromSpecialDeviceMemory(this EvdarenRegionHeader evdarenRegionHeader, IEnumerable<FwDataChunk> chunks)
        {
            if (!chunks.Any() || chunks.Count() != 2)
            {
                return null;
            }

            // The descriptor chunk is kept in a variable because the error-table path copies its
            // TriggerId, RegionId and ChunkIndex into a rebuilt chunk.
            var firstChunkData = chunks.First();
            var specialDeviceMemoryData = new SpecialDeviceMemoryData(firstChunkData.ChunkData.ToArray());

            switch ((SpecialDeviceAddrTypes)specialDeviceMemoryData.SpecialAddrType)
            {
                case SpecialDeviceAddrTypes.UmacErrorTable:
                {
                    // UMAC error tables are parsed only when the descriptor's struct version is 2;
                    // otherwise the result is null.
                    return TryGetErrorTableFromSpecialData<UmacErrorTableVersion2>(2);
                }
                case SpecialDeviceAddrTypes.LmacErrorTable:
                case SpecialDeviceAddrTypes.LmacInfo:
                {
                    // LmacInfo is read the same way as the LMAC error table, and both require
                    // descriptor struct version 4.
                    return TryGetErrorTableFromSpecialData<LmacErrorTableVersion4>(4);
                }
                case SpecialDeviceAddrTypes.TxFifoLmac1:
                {
                    // For TX FIFO config only the second chunk is parsed; the descriptor supplies
                    // the base address, size and type recorded on the result.
                    var chunk = chunks.Skip(1).First();
                    return chunk.GetFwTxFifoConfigRegion(evdarenRegionHeader, specialDeviceMemoryData, FifoDefs.Lmac1Id);
                }
                case SpecialDeviceAddrTypes.TxFifoLmac2:
                {
                    var chunk = chunks.Skip(1).First();
                    return chunk.GetFwTxFifoConfigRegion(evdarenRegionHeader, specialDeviceMemoryData, FifoDefs.Lmac2Id);
                }
                case SpecialDeviceAddrTypes.PersistentStorage:
                {
                    // Persistent storage and every unlisted special type drop the descriptor chunk
                    // and parse the rest as plain device memory, tagged with the header's
                    // RegionId.
                    var noSpecialDataChunks = chunks.Skip(1);
                    return noSpecialDataChunks.GetFwMemoryRegion<FwMemoryRegionData>((uint)evdarenRegionHeader.RegionId);
                }
                default:
                {
                    var noSpecialDataChunks = chunks.Skip(1);
                    return noSpecialDataChunks.GetFwMemoryRegion<FwMemoryRegionData>((uint)evdarenRegionHeader.RegionId);
                }
            }

            // Rebuilds the chunk list so that GetFwErrorTableRegion, which takes the first 4-byte
            // chunk as the table address, finds that address before the payload.
            IFwRegionData TryGetErrorTableFromSpecialData<TErrorTableType>(int supportedVersion) where TErrorTableType : IErrorTable
            {
                if (specialDeviceMemoryData.StructVersion == supportedVersion)
                {
                    // Stands in for the descriptor with a chunk declared 4 bytes long that holds
                    // BaseAddress + AddressOffset. For example, base 0x800000 and offset 0x10 give
                    // address 0x800010.
                    var firstChunkWithErrorTableAddress = new FwDataChunk
                    {
                        TriggerId = firstChunkData.TriggerId,
                        RegionId = firstChunkData.RegionId,
                        ChunkDataSize = 4,
                        ChunkIndex = firstChunkData.ChunkIndex,
                        ChunkData = BitConverter.GetBytes(specialDeviceMemoryData.BaseAddress + specialDeviceMemoryData.AddressOffset)
                    };

                    // The payload chunk follows the address chunk, so everything after the address
                    // becomes the error-table bytes.
                    var modifiedChunks = new[] { firstChunkWithErrorTableAddress }.Concat(chunks.Skip(1));
                    return modifiedChunks.GetFwErrorTableRegion<TErrorTableType>();
                }
                return null;
            }
        }

        /// <summary>
        /// Any exception thrown while TxFifoConfigInfoVer1 parses the payload is swallowed, and the
        /// caller gets null instead of a partial region.
        /// </summary>
        private static IFwTxFifoConfigRegion GetFwTxFifoConfigRegion(this FwDataChunk chunk, EvdarenRegionHeader evdarenRegionHeader, SpecialDeviceMemoryData specialDeviceMemoryData, uint lmacIndex)
        {
            try
            {
                var chunkData = chunk.ChunkData.ToArray();
                var fifoConfigData = new TxFifoConfigInfoVer1(chunkData, lmacIndex);
                return new FwTxFifoConfigRegion
                {
                    SpecialMemoryType = (int)specialDeviceMemoryData.SpecialAddrType,
                    BaseAddress = specialDeviceMemoryData.BaseAddress,
                    Size = specialDeviceMemoryData.SizeInBytes,
                    TxFifoConfigParams = fifoConfigData.FifoConfigInfo
                };
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Concatenates every chunk's payload as the PCI IOSF data and takes EventReason from the
        /// first chunk. The SelectMany is deferred, so the bytes are re-read from the chunks each
        /// time Data is enumerated.
        /// </summary>
        private static IPciIOsfRegionData GetPciIOsfRegion(this IEnumerable<FwDataChunk> chunks)
        {
            if (!chunks.Any())
            {
                return null;
            }

            var data = chunks.SelectMany(c => c.ChunkData);
            int eventReason = chunks.First().EventReason;

            return new PciIOsfRegionData
            {
                PciIOsfConfigData = new PciIOsfData
                {
                    Data = data
                },
                EventReason = eventReason
            };
        }
        
        /// <summary>
        /// Layout of the joined payload: a 32-bit command id at byte 0, a 32-bit group id at byte
        /// 4, then the notification body from byte 8 on.
        /// </summary>
        private static IFwNotificationRegionData GetFwNotificationRegion(this IEnumerable<FwDataChunk> chunks)
        {
            if (!chunks.Any())
            {
                return null;
            }

            var data = chunks.SelectMany(c => c.ChunkData).ToArray();
            int eventReason = chunks.First().EventReason;

            // BitConverter throws if the joined payload is shorter than 8 bytes.
            uint cmdId = BitConverter.ToUInt32(data, 0);
            uint groupId = BitConverter.ToUInt32(data, 4);

            // NotificationData is a deferred Skip over the copied array, so it holds the bytes
            // after the two ids.
            return new FwNotificationRegionData
            {
                EventReason = eventReason,
                GroupId = groupId,
                CmdId = cmdId,
                NotificationData = data.Skip(8)
            };
        }

        /// <summary>
        /// The RX FIFO region is filled only when exactly one chunk arrives. Any other count
        /// returns a region with an empty entry list.
        /// </summary>
        private static IFwRxFifoRegionData GetFwRxFifoRegion(this IEnumerable<FwDataChunk> chunks)
        {
            var fifoDataCollection = new List<FiFoDataEntry>();
            var fifoRegion = new FwRxFiFoRegionData
            {
                FiFoDataEntries = fifoDataCollection
            };

            if (chunks.Count() == 1)
            {
                var entry = chunks.First();
                // The list passed by ref is the same object already assigned to FiFoDataEntries,
                // so entries added here show up in the returned region.
                new[] { entry }.FillFifoDataCollection(ref fifoDataCollection);
            }

            return fifoRegion;
        }

        /// <summary>
        /// Unlike RX, every TX chunk is joined and parsed as one FIFO buffer.
        /// </summary>
        private static IFwTxFifoRegionData GetFwTxFifoRegion(this IEnumerable<FwDataChunk> chunks)
        {
            var fifoDataCollection = new List<FiFoDataEntry>();
            var fifoRegion = new FwTxFiFoRegionData
            {
                FiFoDataEntries = fifoDataCollection
            };

            chunks.FillFifoDataCollection(ref fifoDataCollection);
            return fifoRegion;
        }

        /// <summary>
        /// Parses joined FIFO dumps. Bytes 0–3 hold the register count n, bytes 4–7 are not read,
        /// and entries start at byte 8. Each entry is a FIFO index followed by n address/value
        /// pairs.
        /// </summary>
        private static void FillFifoDataCollection(this IEnumerable<FwDataChunk> chunks, ref List<FiFoDataEntry> fiFoDataEntries)
        {
            var allData = chunks.SelectMany(c => c.ChunkData).ToArray();
            uint registerElementCount = BitConverter.ToUInt32(allData, 0);

            // Entry size is one index word plus 2n words. For example, n = 2 gives 4 + 16 = 20
            // bytes: index, addr0, val0, addr1, val1.
            int sizeOfEntry = (((int) registerElementCount*2*4) + 4);
            int offset = 8;

            while (offset < allData.Length)
            {
                var regCollection = new List<FifoRegisterDataEntry>();
                var entry = new FiFoDataEntry
                {
                    FifoIndex = BitConverter.ToUInt32(allData, offset),
                    Registers = regCollection
                };

                // Odd i walks the pairs: for i = 1 the address is at offset+4 and the value at
                // offset+8, and for i = 3 they are at offset+12 and offset+16.
                for (uint i = 1; i <= registerElementCount*2; i += 2)
                {
                    var reg = new FifoRegisterDataEntry
                    {
                        Address = BitConverter.ToUInt32(allData, offset + (int) (i* 4)),
                        Value = BitConverter.ToUInt32(allData, offset + (int) ((i + 1) * 4))
                    };
                    regCollection.Add(reg);
                }
                fiFoDataEntries.Add(entry);
                // The loop ends once offset reaches the data length. A trailing partial entry
                // makes BitConverter throw.
                offset += sizeOfEntry;
            }
        }

        /// <summary>
        /// Joins DBGM buffer chunks into one byte array. If the first chunk is a 12-byte chunk
        /// indexed with DbgmHeaderToken, its three ints become the partial packet number, packet
        /// number and timestamp, and the chunk is left out of the data; otherwise all three stay 0.
        /// First() throws on an empty sequence.
        /// </summary>
        private static IDbgmFwRegionData GetFwDbgmRegion(this IEnumerable<FwDataChunk> chunks)
        {
            var firstChunkData = chunks.First();
            int dbgmPartialPacketNum = 0;
            int dbgmPacketNum = 0;
            int dbgmTimestamp = 0;

            if (firstChunkData.ChunkIndex == DbgmHeaderToken && firstChunkData.ChunkDataSize == 12)
            {
                var dbgmHeader = firstChunkData.ChunkData.ToArray();
                dbgmPartialPacketNum = BitConverter.ToInt32(dbgmHeader, 0);
                dbgmPacketNum = BitConverter.ToInt32(dbgmHeader, 4);
                dbgmTimestamp = BitConverter.ToInt32(dbgmHeader, 8);
                // Reassigning chunks drops the header from the joined data. EventReason below
                // still comes from the first original chunk.
                chunks = chunks.Skip(1);
            }

            var dbgmData = chunks.SelectMany(c => c.ChunkData).ToArray();

            return new DbgmFwRegionData
            {
                HeaderData = new DbgmHeaderData(dbgmPartialPacketNum, dbgmPacketNum, dbgmTimestamp, dbgmData.Length),
                DbgmDataBytes = dbgmData,
                EventReason = firstChunkData.EventReason
            };
        }

        /// <summary>
        /// The joined payload is a flat run of 8-byte records, each a 32-bit address then a 32-bit
        /// value. For example, 16 bytes produce two entries.
        /// </summary>
        private static IFwMapRegionData GetFwMapRegionPeriph(this IEnumerable<FwDataChunk> chunks)
        {
            var mapDataCollection = new List<MapDataEntry>();
            var mapRegion = new FwMapRegionData
            {
                MapData = mapDataCollection
            };

            var chunkData = chunks.SelectMany(c => c.ChunkData).ToArray();

            for (int i = 0; i < chunkData.Length; i += 4)
            {
                uint address = BitConverter.ToUInt32(chunkData, i);
                // This extra step plus the loop's own += 4 advances 8 bytes per record.
                i += 4;
                uint value = BitConverter.ToUInt32(chunkData, i);

                mapDataCollection.Add(new MapDataEntry
                {
                    Address = address,
                    Value  = value
                });
            }

            return mapRegion;
        }

        /// <summary>
        /// Chunks come in pairs: a 4-byte chunk holding a start address, then a chunk of
        /// consecutive 32-bit values. Any chunk that is not 4 bytes where an address is expected is
        /// skipped.
        /// </summary>
        private static IFwMapRegionData GetFwMapRegionCsr(this IEnumerable<FwDataChunk> chunks)
        {
            var mapDataCollection = new List<MapDataEntry>();
            var mapRegion = new FwMapRegionData
            {
                MapData = mapDataCollection
            };

            var chunkDataCollection = chunks.ToList();

            for (int i = 0; i < chunkDataCollection.Count; i++)
            {
                var currentAddressChunk = chunkDataCollection[i];

                if (currentAddressChunk.ChunkDataSize != 4)
                {
                    continue;
                }

                uint address = BitConverter.ToUInt32(currentAddressChunk.ChunkData.ToArray(), 0);

                // Moves to the data chunk that follows the address, so the outer loop resumes
                // after the pair.
                i++;

                var dataChunk = chunkDataCollection[i];
                var parsedData = dataChunk.ChunkData.ToArray();
                
                // Each value gets the start address plus its byte offset. Address 0x100 with 12
                // data bytes yields entries at 0x100, 0x104 and 0x108.
                for (int j = 0; j < parsedData.Length; j += 4)
                {
                    uint value = BitConverter.ToUInt32(parsedData, j);

                    var mapItem = new MapDataEntry
                    {
                        Address = (uint)(address + j),
                        Value = value
                    };

                    mapDataCollection.Add(mapItem);
                }
            }

            return mapRegion;
        }

        /// <summary>
        /// Creates TFwMemoryDataType through its parameterless constructor and fills MemoryData
        /// with address runs. A chunk with ChunkIndex 0 opens a new run at the address it holds,
        /// and the chunk after it supplies that run's first data.
        /// </summary>
        private static IFwMemoryRegionData GetFwMemoryRegion<TFwMemoryDataType>(this IEnumerable<FwDataChunk> chunks, uint memoryType) where TFwMemoryDataType : FwMemoryRegionData
        {
            var memoryRegion = Activator.CreateInstance<TFwMemoryDataType>();

            memoryRegion.MemoryType = memoryType;
            memoryRegion.MemoryData = new List<MemoryDataEntry>();
            var allChunks = chunks.ToList();

            for (int i = 0; i < allChunks.Count; i++)
            {
                var currentChunk = allChunks[i];
                var currentData = currentChunk.ChunkData.ToArray();

                // Starting-address chunk: reads the address, opens a new entry, then swaps in the
                // next chunk's bytes so they are parsed in this same iteration.
                if (currentChunk.ChunkIndex == 0)
                {
                    uint startingAddress = BitConverter.ToUInt32(currentData, 0);
                    // Consumes the following chunk here. With chunks [index 0: 0x1000], [8 bytes],
                    // [4 bytes], the result is one entry at 0x1000 holding three words.
                    i++;
                    ((List<MemoryDataEntry>) memoryRegion.MemoryData).Add(new MemoryDataEntry
                    {
                        Address = startingAddress,
                        Data = new List<uint>()
                    });
                    currentData = allChunks[i].ChunkData.ToArray();
                }

                var parsedData = new List<uint>();

                for (int j = 0; j < currentData.Length; j += 4)
                {
                    parsedData.Add(BitConverter.ToUInt32(currentData, j));
                }

                // Words from chunks that don't start a run are appended to the most recent entry.
                var lastMemoryData = GetLastMemoryData();
                ((List<uint>)lastMemoryData.Data).AddRange(parsedData);
            }

            // If data arrives before any starting-address chunk, an entry with a default Address
            // is created to hold it.
            MemoryDataEntry GetLastMemoryData()
            {
                if (!memoryRegion.MemoryData.Any())
                {
                    ((List<MemoryDataEntry>) memoryRegion.MemoryData).Add(new MemoryDataEntry
                    {
                        Data = new List<uint>()
                    });
                }

                return memoryRegion.MemoryData.Last();
            }

            return memoryRegion;
        }

        /// <summary>
        /// The first 4-byte chunk holds the error-table address, and every chunk after it is joined
        /// as the table bytes. Chunks before that one are ignored, and if there is no 4-byte chunk
        /// the result is null.
        /// </summary>
        private static IFwErrorTableRegionData GetFwErrorTableRegion<TErrorTableType>(this IEnumerable<FwDataChunk> chunks) where TErrorTableType : IErrorTable
        {
            var chunkCollection = chunks.ToList();
            var validErrorTableCollection = chunkCollection.SkipWhile(c => c.ChunkDataSize != 4);

            if (!validErrorTableCollection.Any())
            {
                return null;
            }

            uint errorTableAddress = BitConverter.ToUInt32(validErrorTableCollection.First().ChunkData.ToArray(), 0);
            // The same SkipWhile, plus Skip(1), drops the address chunk and anything before it,
            // leaving only the table payload.
            var validErrorTableData = chunkCollection.SkipWhile(c => c.ChunkDataSize != 4).Skip(1);
            var errorTableData = validErrorTableData.SelectMany(c => c.ChunkData).ToArray();

            // Parsing the address and bytes into a TErrorTableType is left to the error-table
            // provider.
            return FwErrorTableProvider.CreateNew().GetErrorTable<TErrorTableType>(errorTableAddress, errorTableData);
        }
    }
}
