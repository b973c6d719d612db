using System.Collections.Generic;
using Evdaren.Data.Region;

namespace Evdaren.Data.Dbg
{
    /// <summary>
    /// Represents a dbgm fw region data
    /// </summary>
    public interface IDbgmFwRegionData : IFwRegionData
    {
        /// <summary>
        /// Gets the dbg header data.
        /// </summary>
        DbgmHeaderData HeaderData { get; }

        /// <summary>
        /// Gets dbgm data
        /// </summary>
        IEnumerable<uint> DbgmData { get; }

        /// <summary>
        /// Gets dbgm data in bytes
        /// </summary>
        IEnumerable<byte> DbgmDataBytes { get; }
    }
}
