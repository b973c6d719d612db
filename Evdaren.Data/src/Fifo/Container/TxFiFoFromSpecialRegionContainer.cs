/*
 * Gathers firmware memory entries and Tx FIFO config regions, then rebuilds one Tx FIFO dump
 * region per config region. Memory entries whose range covers the shared-memory window are
 * flattened into one byte stream. Each FIFO in a config region gets its slice of that stream plus
 * its four pointer registers. Add and set calls may come in any order before GetTxFifoRegionData,
 * because the list, the map and the window are read only there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evdaren.Data.Formatter.File.Dump.Data;
using Evdaren.Data.Memory;
using Evdaren.Data.Region;

namespace Evdaren.Data.Fifo.Container
{
    internal class TxFiFoFromSpecialRegionContainer : ITxFiFoFromSpecialRegionContainer
    {
        /// <summary>
        /// When SetSharedMemAddress is never called, the window runs from 0x400000 up to 0x401000.
        /// </summary>
        private static readonly int SharedMemDefaultAddress = 0x400000;
        private static readonly int SharedMemDefaultSize = 0x1000;

        private readonly List<MemoryDataEntry> m_MemoryDataEntries;
        /// <summary>
        /// Keyed by region header, so adding a header equal to an existing key replaces its config
        /// region rather than adding a second one. Each distinct key yields one output region.
        /// </summary>
        private readonly Dictionary<EvdarenRegionHeader, IFwTxFifoConfigRegion> m_FwTxFifoConfigParamsMap;
        private int m_SharedMemAddress = SharedMemDefaultAddress;
        private int m_SharedMemSize = SharedMemDefaultSize;

        private TxFiFoFromSpecialRegionContainer()
        {
            m_FwTxFifoConfigParamsMap = new Dictionary<EvdarenRegionHeader, IFwTxFifoConfigRegion>();
            m_MemoryDataEntries = new List<MemoryDataEntry>();
        }

        /// <summary>
        /// The constructor is private, so instances come only from here, starting with empty
        /// collections and the default window.
        /// </summary>
        internal static ITxFiFoFromSpecialRegionContainer CreateNew()
        {
            return new TxFiFoFromSpecialRegionContainer();
        }

        /// <summary>
        /// Optional method to set the Txfifo shared mem address and size if different
        /// from defaults (0x400000-0x1000).
        /// </summary>
        public void SetSharedMemAddress(int sharedMemAddress, int sharedMemSize)
        {
            // No checks are made on these values. They feed only the coverage filter when
            // GetTxFifoRegionData next runs, so they also apply to data added before this call.
            m_SharedMemAddress = sharedMemAddress;
            m_SharedMemSize = sharedMemSize;
        }

        public void AddFifoMemoryData(IFwMemoryRegionData data)
        {
            // Entries accumulate across calls with no de-duplication, so overlapping dumps are all
            // kept and each can pass the coverage filter.
            m_MemoryDataEntries.AddRange(data.MemoryData);
        }

        public void AddFwTxFifoConfigRegionData(EvdarenRegionHeader evdarenRegionHeader, IFwTxFifoConfigRegion fifoConfigRegion)
        {
            m_FwTxFifoConfigParamsMap[evdarenRegionHeader] = fifoConfigRegion;
        }



        public IEnumerable<EvdarenDumpData<IFwRegionData>> GetTxFifoRegionData()
        {
            // With no memory or no config regions there is nothing to rebuild, so an empty
            // sequence is returned.
            if (!m_MemoryDataEntries.Any())
                return Enumerable.Empty<EvdarenDumpData<IFwRegionData>>();

            if (!m_FwTxFifoConfigParamsMap.Any())
                return Enumerable.Empty<EvdarenDumpData<IFwRegionData>>();

            // Only memory entries that fully cover the shared memory window are kept; each word is
            // four bytes.
            var txFifoDataBytes = m_MemoryDataEntries
                .Where(mem => m_SharedMemAddress >= (int)mem.Address &&
                              m_SharedMemAddress + m_SharedMemSize <= mem.Address + mem.Data.Count() * 4)  // Don't pickup partial txfifo memory below base address 
                .SelectMany(mem => mem.Data)
                .SelectMany(BitConverter.GetBytes);

            // In the coverage filter above with the default window, an entry at 0x3FF000 holding
            // 0x800 words ends at 0x3FF000 + 0x2000 = 0x401000 and is kept. An entry starting at
            // 0x400004 is dropped.
            var dataToReturn = new List<EvdarenDumpData<IFwRegionData>>();

            foreach (var regionDataPairs in m_FwTxFifoConfigParamsMap)
            {
                var fiFoDataEntries = new List<FiFoDataEntry>();

                var fwTxFiFoRegionData = new FwTxFiFoRegionData
                {
                    FiFoDataEntries = fiFoDataEntries
                };

                // A fresh header copy is built so renaming the region does not change the
                // dictionary key's descriptor.
                var dataItem = new EvdarenDumpData<IFwRegionData>
                {
                    RegionHeader = new EvdarenRegionHeader()
                    {
                        Length = regionDataPairs.Key.Length,
                        HeaderDescriptor = new EvdarenRegionHeaderDescriptor()
                        {
                            RegionName = regionDataPairs.Key.HeaderDescriptor.RegionName,
                            Version = regionDataPairs.Key.HeaderDescriptor.Version,
                        },
                        RegionId = regionDataPairs.Key.RegionId,
                        NumberOfRanges = regionDataPairs.Key.NumberOfRanges,
                        RegionType = regionDataPairs.Key.RegionType
                    },
                    Data = fwTxFiFoRegionData
                };

                var regionNameString = dataItem.RegionHeader.HeaderDescriptor.RegionName;
                if (regionNameString.Contains("_"))
                {
                    // For "lmac_tx_1" the name becomes "txfifo_$_1", keeping only the last
                    // underscore-separated part.
                    dataItem.RegionHeader.HeaderDescriptor.RegionName = "txfifo_$_" + regionNameString.Split(new[] { "_" }, StringSplitOptions.RemoveEmptyEntries).Last();
                }

                // The item is added before its FIFO entries are filled. The entry list is held by
                // reference, so entries appended below still appear in the returned item.
                dataToReturn.Add(dataItem);

                // The byte query is lazy and is re-run for each FIFO when ToArray is called.
                // BaseAddress is an offset into the concatenated bytes of the kept entries, not an
                // absolute address. For example, BaseAddress 0x100 and Size 0x40 yield bytes 256
                // to 319, and a shorter stream gives a shorter or empty array.
                foreach (var txFifoConfigParam in regionDataPairs.Value.TxFifoConfigParams)
                {
                    // "Named" register map: WrPtr, HBusWrPtr, RdPtr, FencePtr
                    var wrPtrInfo = new FifoRegisterDataEntry
                    {
                        FifoName = "WrPtr",
                        Value = txFifoConfigParam.FifoRegisterDataEntry.WrPtr
                    };

                    var hBusWrPtrInfo = new FifoRegisterDataEntry
                    {
                        FifoName = "HBusWrPtr",
                        Value = txFifoConfigParam.FifoRegisterDataEntry.HBusWrPtr
                    };

                    var rdPtrInfo = new FifoRegisterDataEntry
                    {
                        FifoName = "RdPtr",
                        Value = txFifoConfigParam.FifoRegisterDataEntry.RdPtr
                    };

                    var fencePtrInfo = new FifoRegisterDataEntry
                    {
                        FifoName = "FencePtr",
                        Value = txFifoConfigParam.FifoRegisterDataEntry.FencePtr
                    };

                    // The register order WrPtr, HBusWrPtr, RdPtr, FencePtr is fixed here.
                    var fifoDataEntry = new FiFoDataEntry
                    {
                        FifoIndex = txFifoConfigParam.FifoIndex,
                        Registers = new[] { wrPtrInfo, hBusWrPtrInfo, rdPtrInfo, fencePtrInfo },
                        FifoData = txFifoDataBytes
                            .Skip((int)txFifoConfigParam.FifoParams.BaseAddress)
                            .Take((int)txFifoConfigParam.FifoParams.Size)
                            .ToArray()
                    };

                    fiFoDataEntries.Add(fifoDataEntry);
                }
            }

            // The list is built eagerly, with one item per map entry, in the dictionary's
            // enumeration order.
            return dataToReturn;
        }
    }
}
