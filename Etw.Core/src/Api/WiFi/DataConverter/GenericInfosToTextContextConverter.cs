/*
 * Turns parsed firmware dump items into file-formatter contexts: one per region, plus one for the
 * software info if present. Regions are decoded in region-type order. Memory regions are pooled
 * into a byte stream, and tx FIFO configuration regions are fed into a shared
 * TxFiFoFromSpecialRegionContainer. When a shared-memory configuration item is present, rx and tx
 * FIFO regions then get their data sliced out of that byte stream, at offsets relative to the
 * shared memory base address. Finally, if the container yields tx FIFO data, that data replaces
 * every tx FIFO context built from the regions.
 */
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.GenericInfoExtensions;
using Etw.Core.Api.Extensions.Data.FwData.VersionSix;
using Etw.Core.Api.WiFi.Data.FwData.VersionFive.DeviceMemory;
using Etw.Core.Api.WiFi.Data.FwData.VersionSeven.Region;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.DeviceMemory;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Header;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Software;
using Evdaren.Data.Defs;
using Evdaren.Data.Fifo;
using Evdaren.Data.Fifo.Container;
using Evdaren.Data.Formatter.Context;
using Evdaren.Data.Formatter.File.Dump.Data;
using Evdaren.Data.Memory;
using Evdaren.Data.Region;
using System.Collections.Generic;
using System;
using System.Linq;
using Etw.Core.Api.WiFi.Data.FwData.VersionSeven.Region.Header;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Chunk;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Tlv;

namespace Etw.Core.Api.WiFi.DataConverter
{
    public class GenericInfosToTextContextConverter : IGenericInfosToTextContextConverter
    {
        /// <summary>
        /// Instances come only from this factory, because the constructor is private.
        /// </summary>
        public static IGenericInfosToTextContextConverter CreateNew()
        {
            return new GenericInfosToTextContextConverter();
        }

        private GenericInfosToTextContextConverter()
        {
        }

        /// <summary>
        /// Returns a materialized list. Region contexts come first in ascending region type, then
        /// the software-info context, then any container-built tx FIFO contexts, which displace the
        /// region-built tx FIFO ones.
        /// </summary>
        public IEnumerable<EvdarenFileFormatterContext> ConvertGenericInfoToTextContext(string baseDirectory,
            IEnumerable<GenericInfo> items)
        {

            // Collects every memory entry from memory regions. It stays empty when there is no
            // shared-memory configuration item, so memData is empty and the FIFO update loop does
            // nothing.
            List<MemoryDataEntry> memoryData = new List<MemoryDataEntry>();
            
            // Ordering by region type fixes both the output order and the order in which regions
            // reach the tx FIFO container.
            var regionEntries = items.CastAs<RegionEntry>().OrderBy(region => region.RegionHeader.EvdarenHeader.RegionType).ToList();
            // Only the first configuration item is used; null skips memory pooling and the
            // shared-memory address setup.
            var sMemConfigurationInfo = items.CastAs<SharedMemVersionSixConfigurationInfo>().FirstOrDefault();
            var txFifoFromSpecialRegionContainer = TxFiFoFromSpecialRegionContainer.CreateNew();

            // The selector fills memoryData and the container as side effects, so the ToList below
            // must run it exactly once, before memData or the container are read.
            var dumps = regionEntries
                .Select(regionEntry =>
                {
                    IFwRegionData regionData = regionEntry.Chunks.ToFwRegionInfo(regionEntry.RegionHeader);

                    // With no configuration item, a memory region is neither pooled nor given to
                    // the container; it falls through to the tx FIFO config check and otherwise
                    // only gets its own context.
                    if (sMemConfigurationInfo != null && regionData is IFwMemoryRegionData fwMemoryData)
                    {
                        txFifoFromSpecialRegionContainer.AddFifoMemoryData(fwMemoryData);
                        memoryData.AddRange(fwMemoryData.MemoryData);
                    }
                    else if (regionData is IFwTxFifoConfigRegion txFiFoData)
                    {

                        if (sMemConfigurationInfo != null)
                        {
                            // The shared-memory window is set again for each tx FIFO config
                            // region, before that region's data is added.
                            txFifoFromSpecialRegionContainer.SetSharedMemAddress(sMemConfigurationInfo.SharedMemAdd, sMemConfigurationInfo.SharedMemSize);
                        }
                        
                        txFifoFromSpecialRegionContainer.AddFwTxFifoConfigRegionData(regionEntry.RegionHeader.EvdarenHeader, txFiFoData);
                    }

                    return new EvdarenFileFormatterContext()
                    {
                        DirectoryPath = baseDirectory,
                        DumpData = new EvdarenDumpData<IFwRegionData>()
                        {
                            RegionHeader = regionEntry.RegionHeader.EvdarenHeader,
                            Data = regionData
                        }
                    };
                }).ToList();
            
            
            // The software info has no region entry of its own, so its context is appended after
            // all regions, using the header and data it carries.
            var fwSwInfo = items.CastAs<EvdarenDumpDeviceSwInfo>().FirstOrDefault();
            if (fwSwInfo != null)
            {
                dumps.Add(new EvdarenFileFormatterContext()
                {
                    DirectoryPath = baseDirectory,
                    DumpData = new EvdarenDumpData<IFwRegionData>()
                    {
                        RegionHeader = fwSwInfo.RegionHeader,
                        Data = fwSwInfo.SwInfoData
                    }
                });
            }

            // Keeps only memory entries that span the whole shared-memory window. An entry must
            // start at or below SharedMemAdd, and its end (Address plus four bytes per data
            // element) must reach SharedMemAdd plus SharedMemSize. For example, with SharedMemAdd
            // 0x1000 and size 0x100, an entry at 0x1000 with 64 elements (end 0x1100) is kept, but
            // one with 63 elements (end 0x10FC) is not. Kept elements are flattened into bytes
            // with BitConverter, in entry order; the query is lazy and is rebuilt on each
            // enumeration.
            var memData = memoryData
                .Where(mem => sMemConfigurationInfo.SharedMemAdd >= (int)mem.Address && !(sMemConfigurationInfo.SharedMemAdd + sMemConfigurationInfo.SharedMemSize > mem.Address + mem.Data.Count() * 4))
                .SelectMany(mem => mem.Data).SelectMany(BitConverter.GetBytes);
            
            foreach (var dump in dumps)
            {
                // FIFO regions stay as decoded when no memory bytes matched; otherwise rx and tx
                // regions are filled from the same byte stream.
                if (dump.DumpData.Data is IFwFifoRegionData fifoData && memData.Any())
                {
                    if (fifoData is IFwRxFifoRegionData rxFifoRegion)
                    {
                        UpdateFwRxFifoData(rxFifoRegion, sMemConfigurationInfo, memData);
                    }
                    else if (fifoData is IFwTxFifoRegionData txFifoRegion)
                    {
                        UpdateFwTxFifoData(txFifoRegion, sMemConfigurationInfo, memData);
                    }
                }
            }


            // Lazy projection of the container's tx FIFO data; it is enumerated once by Any and
            // again by AddRange.
            var txFiFoMetaData = txFifoFromSpecialRegionContainer.GetTxFifoRegionData().Select(txFifo =>
            {
                return new EvdarenFileFormatterContext()
                {
                    DirectoryPath = baseDirectory,
                    DumpData = txFifo
                };
            });
            
            if (txFiFoMetaData.Any())
            {
                // Container output takes precedence: region-built tx FIFO contexts are dropped,
                // the rest keep their order, and the container contexts go last.
                dumps = dumps.Where(fileContext => !(fileContext.DumpData.Data is IFwTxFifoRegionData)).ToList();
                dumps.AddRange(txFiFoMetaData);
            }


            return dumps;
        }

        /// <summary>
        /// Fills only the first rx FIFO entry of the region, choosing a UMAC or LMAC slice of the
        /// shared-memory bytes by its FifoIndex. The index is rewritten in place: the legacy UMAC
        /// encoding is converted, and the LMAC path may increment it.
        /// </summary>
        private void UpdateFwRxFifoData(IFwRxFifoRegionData rxFifoRegion, SharedMemVersionSixConfigurationInfo sharedMemConfigurationInfo, IEnumerable<byte> fifoData)
        {
            var fifoRegion = rxFifoRegion.FiFoDataEntries.FirstOrDefault();
            if (fifoRegion == null)
            {
                return;
            }

            // Legacy UMAC indices carry bit 5 and count from zero; they are turned into the
            // FifoDefs.UmacRxFiFoBit encoding, which counts from one. For example, 0x20 becomes 1
            // with that bit set, so it takes the UMAC path below.
            if ((fifoRegion.FifoIndex & LegacyUmacRxFiFoBit) == LegacyUmacRxFiFoBit)
            {
                fifoRegion.FifoIndex = ((fifoRegion.FifoIndex & ~LegacyUmacRxFiFoBit) + 1) | FifoDefs.UmacRxFiFoBit;
            }
            
            
            // Shared by the local functions below. Offsets are byte indices into fifoData,
            // computed as an address minus SharedMemAdd.
            int rxDataOffset = 0;
            int rxDataSize = 0;

            // UMAC index 1 maps to the RxFiFo2 area and index 2 to its control area. Any other
            // index keeps offset and size at zero, which stores an empty buffer.
            void HandleUmacRxFifo()
            {
                if((fifoRegion.FifoIndex & ~FifoDefs.UmacRxFiFoBit) == 1)
                {
                    rxDataOffset = sharedMemConfigurationInfo.RxFiFo2Address - sharedMemConfigurationInfo.SharedMemAdd;
                    rxDataSize = sharedMemConfigurationInfo.RxFiFo2Size;
                }
                
                else if ((fifoRegion.FifoIndex & ~FifoDefs.UmacRxFiFoBit) == 2)
                {
                    // A zero control address means there is no control area, so the entry's
                    // existing FifoData is kept.
                    if (sharedMemConfigurationInfo.RxFiFo2ControlAddress == 0)
                    {
                        return;
                    }
                    rxDataOffset = sharedMemConfigurationInfo.RxFiFo2ControlAddress - sharedMemConfigurationInfo.SharedMemAdd;
                    rxDataSize = sharedMemConfigurationInfo.RxFiFo2ControlSize;
                }
                // The slice is deferred and stored as is, so it is read from fifoData whenever the
                // entry is enumerated.
                IEnumerable<byte> fifoRxBuffer = fifoData.Skip(rxDataOffset).Take(rxDataSize);
                fifoRegion.FifoData = fifoRxBuffer;
            }
            
            // Maps an LMAC index to an entry of LmacSharedMem and stores RxFiFo1Size bytes
            // starting at that LMAC's RxFiFo1Address.
            void HandleLmacRxFifo()
            {
                //verify index is valid
                if (fifoRegion.FifoIndex > sharedMemConfigurationInfo.LmacSharedMem.Length)
                {
                    return;
                }
                //because the index has changed, we need to handle the case 
                uint index = fifoRegion.FifoIndex != sharedMemConfigurationInfo.LmacSharedMem.Length ? fifoRegion.FifoIndex++ : fifoRegion.FifoIndex - 1;

                var fwLmacConfig = sharedMemConfigurationInfo.LmacSharedMem[index];
                
                rxDataOffset = fwLmacConfig.RxFiFo1Address - sharedMemConfigurationInfo.SharedMemAdd;
                
                IEnumerable<byte> fifoRxBuffer = fifoData.Skip(rxDataOffset).Take(fwLmacConfig.RxFiFo1Size);
                fifoRegion.FifoData = fifoRxBuffer;
            }
            
            // This runs after the legacy conversion, so legacy UMAC entries are also dispatched by
            // the UMAC bit.
            if ((fifoRegion.FifoIndex & FifoDefs.UmacRxFiFoBit) == FifoDefs.UmacRxFiFoBit)
            {
                HandleUmacRxFifo();
            } 
            else 
            {
                HandleLmacRxFifo();
            }
        }

        /// <summary>
        /// Walks the LMACs in order and lays each one's tx FIFOs back to back from its
        /// TxFiFoAddress, matching entries by a running index across LMACs. Each TxFifosAddrArray
        /// element is used as a byte length: it bounds the slice and advances the offset.
        /// </summary>
        private void UpdateFwTxFifoData(IFwTxFifoRegionData txFifoRegion, SharedMemVersionSixConfigurationInfo sharedMemConfigurationInfo, IEnumerable<byte> fifoData)
        {
            // Count of tx FIFOs from earlier LMACs, added to the local index to find the matching
            // entry.
            int lastFifoIndex = 0;
            foreach (var lmacInfo in sharedMemConfigurationInfo.LmacSharedMem)
            {
                int offset = lmacInfo.TxFiFoAddress - sharedMemConfigurationInfo.SharedMemAdd;

                // An LMAC whose tx area starts exactly at SharedMemAdd is skipped; because this
                // also skips the increment at the loop's end, its FIFOs add nothing to
                // lastFifoIndex.
                if (offset == 0)
                {
                    continue;
                }

                for (int index = 0; index < lmacInfo.NumOfTxFifo; index++)
                {
                    // Zero-length FIFOs are skipped; the offset would not move for them anyway.
                    if (lmacInfo.TxFifosAddrArray[index] == 0)
                    {
                        continue;
                    }

                    // Example: LMAC 0 with NumOfTxFifo 2, lengths 0x100 and 0x200, and offset 0x40
                    // fills entry 0 from bytes 0x40 to 0x13F and entry 1 from 0x140 to 0x33F; LMAC
                    // 1's first FIFO then matches entry 2. When no entry matches, the data is
                    // skipped but the offset still advances.
                    var fifoRegion = txFifoRegion.FiFoDataEntries.FirstOrDefault(entry => entry.FifoIndex == index + lastFifoIndex);
                    if (fifoRegion != null)
                    {
                        // ToArray copies the slice immediately, unlike the deferred rx slices.
                        fifoRegion.FifoData = fifoData.Skip(offset).Take(lmacInfo.TxFifosAddrArray[index]).ToArray();
                    }
                    
                    offset += lmacInfo.TxFifosAddrArray[index];
                }

                lastFifoIndex += lmacInfo.NumOfTxFifo;
            }
        }

        /// <summary>
        /// Bit 5, so LegacyUmacRxFiFoBit is 0x20.
        /// </summary>
        private static readonly int LegacyUmacRxFiFoBitPos = 5;

        private static readonly uint LegacyUmacRxFiFoBit = 1U << LegacyUmacRxFiFoBitPos;
 }
}
