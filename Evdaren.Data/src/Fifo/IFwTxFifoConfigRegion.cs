using System.Collections.Generic;
using Evdaren.Data.Region;

namespace Evdaren.Data.Fifo
{
    /// <summary>
    /// Represents a fw tx fifo config region for Ax210.
    /// </summary>
    public interface IFwTxFifoConfigRegion : IFwRegionData
    {
        /// <summary>
        /// Gets the special memory type - 0 or 3, the memory type is describing the only configuration option in debug path which is not enabled currently.
        /// When disabled: Writes the number of TX FIFO entries and region body consists of Dword values - base addresses of active TX FIFO 'entries'.
        /// When enabled: Region header contains the info about the 'base address' of the region. Region body contains 24 Dwords - 4 Dwords per TX FIFO (base address, size, read pointer, write pointer).
        /// </summary>
        int SpecialMemoryType { get; }

        /// <summary>
        /// Gets the base address
        /// </summary>
        /// <remarks>
        /// In case of TX FIFO special memory type is enabled this is shared memory base address
        /// </remarks>
        uint BaseAddress { get; }

        /// <summary>
        /// Gets the size
        /// </summary>
        uint Size { get; }

        /// <summary>
        /// Gets the Tx fifo data entries
        /// </summary>
        IEnumerable<TxFifoConfigParam> TxFifoConfigParams { get; }
    }
}
