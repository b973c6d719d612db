namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.DeviceMemory
{
    /// <summary>
    /// Provides device memory types in old firmwares.
    /// </summary>
    public enum MemoryType
    {
        /// <summary>
        /// DccmLmac type.
        /// </summary>
        [MemoryTypeName(Name = "DCCM_LMAC")]
        DccmLmac = 0,

        /// <summary>
        /// DccmUmac type.
        /// </summary>
        [MemoryTypeName(Name = "DCCM_UMAC")]
        DccmUmac = 1,

        /// <summary>
        /// Smem Type.
        /// </summary>
        [MemoryTypeName(Name = "SHARED_MEM")]
        Smem = 2,

        /// <summary>
        /// Omem type.
        /// </summary>
        [MemoryTypeName(Name = "OMEM")]
        Omem = 3,

        /// <summary>
        /// ChMem type.
        /// </summary>
        [MemoryTypeName(Name = "CHMEM")]
        ChMem = 8,

        /// <summary>
        /// Values are not contiguous (4 to 7, 9 and 10 are absent). Each member carries an explicit
        /// value and a MemoryTypeName string, so adding or reordering members does not change
        /// existing numbers or names.
        /// </summary>
        [MemoryTypeName(Name = "DCCM_LMAC2")]
        DccmLmac2 = 11,

        [MemoryTypeName(Name = "ICCM_LMAC")]
        IccmLmac = 12,

        [MemoryTypeName(Name = "ICCM_UMAC")]
        IccmUmac = 13,

        [MemoryTypeName(Name = "ICCM_LMAC2")]
        IccmLmac2 = 14,
    }
}
