using System.Collections.Generic;
using Evdaren.Data.Region;

namespace Evdaren.Data.Fifo
{
    /// <summary>
    /// Represents a fw fifo region data
    /// </summary>
    public interface IFwFifoRegionData : IFwRegionData
    {
        /// <summary>
        /// Gets the fifo data entries
        /// </summary>
        IEnumerable<FiFoDataEntry> FiFoDataEntries { get; }
    }
}
