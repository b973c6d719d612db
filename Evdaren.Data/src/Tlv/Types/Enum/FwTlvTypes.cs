namespace Evdaren.Data.Tlv.Types.Enum
{
    /// <summary>
    /// Type codes of the firmware TLV records. The parser reads a type as Int32 and skips every
    /// code not defined here. Firmware description records are 0x060000xx (0x06000001 is the
    /// software version), debug records are 0x070000xx.
    /// </summary>
    public enum FwTlvTypes
    {
        FwTlvTypeSwVersion = 0x06000001,
        FwTlvTypeBuildTag = 0x06000002,
        FwTlvTypeBuildOptions = 0x06000003,
        FwTlvTypeHwType = 0x06000004,
        FwTlvTypeApiChanges = 0x06000005,
        FwTlvTypeFwCapabilities = 0x06000006,
        FwTlvTypeCalibrationControl = 0x06000007,
        FwTlvTypeCommandsVersionsList = 0x06000008,
        FwTlvTypeErrorRecoveryInfo = 0x06000009,
        FwTlvTypeFmacApiVersion = 0x0600000A,
        FwTlvTypeFmacErrorRecoveryInfo = 0x0600000B,
        FwTlvTypeFseqVersion = 0x0600000C,
        FwTlvTypeGscanCapabilties = 0x0600000D,
        FwTlvTypeLmacAliveAddrs = 0x0600000E,
        FwTlvTypeUmacAliveAddrs = 0x0600000F,
        FwTlvTypeMemDesc = 0x06000010,
        FwTlvTypeMemorySection = 0x06000011,
        FwTlvTypeSupportedChannelsInScanCommand = 0x06000012,
        FwTlvTypeSupportedMacSku = 0x06000013,
        FwTlvTypeSupportedPhySku = 0x06000014,
        FwTlvTypeSvDropVersion = 0x06000015,
        FwTlvTypeSwSkuOptions = 0x06000016,

        FwTlvTypeDbgInfo = 0x07000001,
        FwTlvTypeDbgBufferAllocation = 0x07000002,
        FwTlvTypeDbgHcmd = 0x07000003,
        FwTlvTypeDbgRegion = 0x07000004,
        FwTlvTypeDbgTrigger = 0x07000005,
        FwTlvTypeDbgConfigSet = 0x07000006,
    }
}
