namespace Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Defs
{
    /// <summary>
    /// Provides region types for region six.
    /// </summary>
    public enum FwDbgRegionTypesVersionSix
    {
        /// <summary>
        /// Invalid region.
        /// </summary>
        FwDebugTlvRegionTypeInvalid = 0,

        /// <summary>
        /// Anyone can register to this type and receive all messages which are coming from Ids+: 0x6400 - 0x7FFF 0xA400 - 0xA7FF 0xC400 - 0xCFFF 0xE400 - 0xE7FF.
        /// </summary>
        FwDebugTlvRegionTypeDeviceMemory = 1,

        /// <summary>
        /// Anyone can register to this type and receive all messages which are coming from Ids+: 0x8000 - 0x8FFF 0xA000 - 0xA3FF.
        /// </summary>
        FwDebugTlvRegionTypeDevicePeripheryMac = 2,

        /// <summary>
        /// Anyone can register to this type and receive all messages which are coming from Ids+: 0x9000 - 0x9FFF 0xB000 - 0xB7FF.
        /// </summary>
        FwDebugTlvRegionTypeDevicePeripheryPhy = 3,

        /// <summary>
        /// Anyone can register to this type and receive all messages which are coming from Ids+: 0xB800 0xBFFF 0xC000 - 0xC3FF.
        /// </summary>
        FwDebugTlvRegionTypeDevicePeripheryAux = 4,

        /// <summary>
        /// DramBuffer.
        /// </summary>
        FwDebugTlvRegionTypeDramBuffer = 5,

        /// <summary>
        /// DramImr.
        /// </summary>
        FwDebugTlvRegionTypeDramImr = 6,

        /// <summary>
        /// InternalBuffer.
        /// </summary>
        FwDebugTlvRegionTypeInternalBuffer = 7,

        /// <summary>
        /// DeviceTxFifo.
        /// </summary>
        FwDebugTlvRegionTypeDeviceTxFifo = 8,

        /// <summary>
        /// DeviceRxFifo.
        /// </summary>
        FwDebugTlvRegionTypeDeviceRxFifo = 9,

        /// <summary>
        /// Vm.
        /// </summary>
        FwDebugTlvRegionTypeVm = 10,

        /// <summary>
        /// CSR.
        /// </summary>
        FwDebugTlvRegionTypeCsr = 11,

        /// <summary>
        /// Lmac error table.
        /// </summary>
        FwDebugTlvRegionTypeLmacErrorTable = 14,

        /// <summary>
        /// UMAC error table.
        /// </summary>
        FwDebugTlvRegionTypeUmacErrorTable = 15,
    }
}
