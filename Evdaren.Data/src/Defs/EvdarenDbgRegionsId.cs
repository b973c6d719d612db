namespace Evdaren.Data.Defs
{
    /// <summary>
    /// Contains the definition of the Id's of debug regions in TLV Evdaren dump
    /// </summary>
    internal enum FwEvdarenDbgRegionIds
    {
        /// <summary>
        /// These values are region ids in the dump and must match the firmware numbering, so
        /// existing entries must not be renumbered.
        /// </summary>
        FwTlvDebugRegionsIdFwRspOrNotif = 0,
        FwTlvDebugRegionsIdMacPeriph = 1,
        FwTlvDebugRegionsIdPhyPeriph = 2,
        FwTlvDebugRegionsIdTxfifo = 3,
        FwTlvDebugRegionsIdRxfifo1Lmac1 = 4,
        FwTlvDebugRegionsIdRxfifo1Lmac2 = 5,
        FwTlvDebugRegionsIdRxfifo2Umac = 6,
        FwTlvDebugRegionsIdRxfifo2CUmac = 7,
        FwTlvDebugRegionsIdVm = 8,
        FwTlvDebugRegionsIdUmacDccm = 9,
        FwTlvDebugRegionsIdUmacErrorTable = 10,
        FwTlvDebugRegionsIdLmac1Dccm = 11,
        FwTlvDebugRegionsIdLmac1ErrorTable = 12,
        FwTlvDebugRegionsIdLmac2Dccm = 13,
        FwTlvDebugRegionsIdLmac2ErrorTable = 14,
        FwTlvDebugRegionsIdSmem = 15,
        FwTlvDebugRegionsIdSmemMonitor = 16,
        FwTlvDebugRegionsIdChmem = 17,
        FwTlvDebugRegionsIdCsr = 18,
        FwTlvDebugRegionsIdPciConfig = 19,
        FwTlvDebugRegionsIdUsnifferSwEvtMsk = 20,
        FwTlvDebugRegionsIdDbgPeriph = 21,
        FwTlvDebugRegionsIdWecu = 22,
        /// <summary>
        /// Ids 23 to 28 have no entry here, so such regions map to no named member.
        /// </summary>
        FwTlvDebugRegionsIdDramMonitor1 = 29,
        FwTlvDebugRegionsIdDramMonitor2 = 30,
        FwTlvDebugRegionsIdDramMonitor3 = 31,
        /// <summary>
        /// Carries the high bit set on top of the Vm id 8; the unchecked cast is needed because
        /// 0x80000008 exceeds int.MaxValue and becomes a negative int.
        /// </summary>
        FwTlvDebugRegionsIdVmExtended = unchecked((int)0x80000008),
    }

    /// <summary>
    /// Contains the definition of the region types of debug regions in TLV Evdaren dump
    /// </summary>
    public enum FwEvdarenDbgRegionTypes
    {
        /// <summary>
        /// Invalid region type.
        /// </summary>
        FwDebugTlvRegionTypeInvalid = 0x0,

        /// <summary>
        /// TLV debug region.
        /// </summary>
        FwTlvDebugRegionTypeTlv = 0x1,

        /// <summary>
        /// Internal buffer (like SRAM) debug region.
        /// </summary>
        FwTlvDebugRegionTypeInternalBuffer = 0x2,

        /// <summary>
        /// Dram buffer.
        /// </summary>
        FwTlvDebugRegionTypeDramBuffer,

        /// <summary>
        /// Tx FiFo debug region.
        /// </summary>
        FwTlvDebugRegionTypeDeviceTxFifo,

        /// <summary>
        /// Rx FiFo debug region.
        /// </summary>
        FwTlvDebugRegionTypeDeviceRxFifo,

        /// <summary>
        /// Lmac error table data.
        /// </summary>
        FwTlvDebugRegionTypeLmacErrorTable,

        /// <summary>
        /// Umac error table data.
        /// </summary>
        FwTlvDebugRegionTypeUmacErrorTable,

        /// <summary>
        /// FW rsp / notif
        /// </summary>
        FwTlvDebugRegionTypeFwRspOrNotification,

        /// <summary>
        /// Device memory data
        /// </summary>
        FwTlvDebugRegionTypeDeviceMemory,

        /// <summary>
        /// Mac peripherals data
        /// </summary>
        FwTlvDebugRegionTypeDevicePeripheryMac,
        /// <summary>
        /// Phy peripherals data
        /// </summary>
        FwTlvDebugRegionTypeDevicePeripheryPhy,
        /// <summary>
        /// Aux peripherals data
        /// </summary>
        FwTlvDebugRegionTypeDevicePeripheryAux,
        /// <summary>
        /// Processor registers / RAM 
        /// </summary>
        FwTlvDebugRegionTypeVm,
        /// <summary>
        /// CSR debug region.
        /// </summary>
        FwTlvDebugRegionTypeCsr,
        /// <summary>
        /// DRAM IMR debug region.
        /// </summary>
        FwTlvDebugRegionTypeDramImr,
        /// <summary>
        /// PCI IOSF Config debug region.
        /// </summary>
        FwTlvDebugRegionTypePciIOsfConfig,
        /// <summary>
        /// Special Device Memory type. In this debug region there are two data elements: 
        /// 32bits Dwords containing address and size (the region body contains all interested addresses in this mode) and then next Dwords are the actual data dumped.
        /// </summary>
        FwTlvDebugRegionTypeSpecialDeviceMemory,


        /// <summary>
        /// Defines a special region type
        /// </summary>
        FwTlvDebugRegionTypeImageInfo = int.MinValue,
    }
}
