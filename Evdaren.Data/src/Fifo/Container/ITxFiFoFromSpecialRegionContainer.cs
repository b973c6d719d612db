/*
 * Declares an internal container that takes shared memory bounds, fifo memory regions and Tx fifo
 * config regions with their headers, and returns Tx fifo region data as dump entries.
 */
using System.Collections.Generic;
using Evdaren.Data.Formatter.File.Dump.Data;
using Evdaren.Data.Memory;
using Evdaren.Data.Region;

namespace Evdaren.Data.Fifo.Container
{
    internal interface ITxFiFoFromSpecialRegionContainer
    {
        void SetSharedMemAddress(int sharedMemAddress, int sharedMemSize);
        void AddFifoMemoryData(IFwMemoryRegionData data);
        void AddFwTxFifoConfigRegionData(EvdarenRegionHeader evdarenRegionHeader, IFwTxFifoConfigRegion fifoConfigRegion);

        IEnumerable<EvdarenDumpData<IFwRegionData>> GetTxFifoRegionData();
    }
}
