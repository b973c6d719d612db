using Evdaren.Data.Memory;
using Evdaren.Data.Region;

namespace Evdaren.Data.ErrorTable
{
    /// <summary>
    /// Represents a fw error table region data
    /// </summary>
    public interface IFwErrorTableRegionData : IFwRegionData
    {
        /// <summary>
        /// Gets or sets the memory data entry
        /// </summary>
        MemoryDataEntry MemoryData { get; set; }

        /// <summary>
        /// Gets the parsed error table
        /// </summary>
        IErrorTable ErrorTable { get; }
    }
}
