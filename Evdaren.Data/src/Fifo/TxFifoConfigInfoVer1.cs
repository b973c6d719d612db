/*
 * Parses a raw transmit FIFO configuration buffer for one LMAC into 15 per-FIFO parameter entries.
 * The buffer holds two back-to-back tables. The first starts at byte 0 and has 15 eight-byte base
 * address and size pairs. The second starts at byte 120 and has 15 sixteen-byte pointer blocks:
 * write, bus write, read and fence. The constructor walks both tables together with two cursors,
 * so the i-th pair and the i-th pointer block form one entry.
 */
using System;
using System.Collections.Generic;

namespace Evdaren.Data.Fifo
{
    public readonly struct TxFifoConfigInfoVer1 
    {
        private static readonly int TxFifoRegisterNum = 15;
        /// <summary>
        /// 15 * 2 * 4 = 120, the byte just past the table of base and size pairs.
        /// </summary>
        private static readonly int TxFifoRegisterDataOffsetBytes = TxFifoRegisterNum * 2 * 4;
        private static readonly int TxFifoRegisterDataSizeBytes = 16;

        /// <summary>
        /// The last read ends at byte 120 + 15 * 16 = 360, so a shorter array makes BitConverter
        /// throw.
        /// </summary>
        public TxFifoConfigInfoVer1(byte[] data, uint lmacIndex)
        {
            var paramList = new List<TxFifoConfigParam>();

            var specialRegionsInfoIndex = 0;
            var fifoDataOffsetBytes = TxFifoRegisterDataOffsetBytes;
            for (var fifoIndex = 0; fifoIndex < TxFifoRegisterNum; ++fifoIndex)
            {
                var fifoParams = new TxFifoParams
                {
                    // Little Endian
                    BaseAddress = BitConverter.ToUInt32(data, specialRegionsInfoIndex),
                    Size = BitConverter.ToUInt32(data, specialRegionsInfoIndex + 4)
                };

                var fifoRegisterDataEntry = new NamedFifoRegisterDataEntry
                {
                    WrPtr = BitConverter.ToUInt32(data, fifoDataOffsetBytes),
                    HBusWrPtr = BitConverter.ToUInt32(data, fifoDataOffsetBytes + 4),
                    RdPtr = BitConverter.ToUInt32(data, fifoDataOffsetBytes + 8),
                    FencePtr = BitConverter.ToUInt32(data, fifoDataOffsetBytes + 12)
                };

                var txFifoConfigParam = new TxFifoConfigParam
                {
                    FifoIndex = (uint)(fifoIndex + lmacIndex * TxFifoRegisterNum),
                    FifoParams = fifoParams,
                    FifoRegisterDataEntry = fifoRegisterDataEntry,
                };

                paramList.Add(txFifoConfigParam);

                // Both cursors must advance on every pass to keep the two tables aligned.
                specialRegionsInfoIndex += 8;
                fifoDataOffsetBytes += TxFifoRegisterDataSizeBytes;
            }

            FifoConfigInfo = paramList;
        }

        public IEnumerable<TxFifoConfigParam> FifoConfigInfo { get; }
    }
}
