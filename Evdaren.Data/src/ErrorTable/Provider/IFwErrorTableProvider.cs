namespace Evdaren.Data.ErrorTable.Provider
{
    /// <summary>
    /// Represents a fwerror table information provider
    /// </summary>
    public interface IFwErrorTableProvider
    {
        /// <summary>
        /// Returns the parsed fwerror table based on the error table type and region data
        /// </summary>
        IFwErrorTableRegionData GetErrorTable<TErrorTableType>(uint baseAddress, byte[] regionData) where TErrorTableType : IErrorTable;

    }
}
