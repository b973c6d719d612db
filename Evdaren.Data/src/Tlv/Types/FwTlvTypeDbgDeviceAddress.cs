/*
 * Holds a device memory region's size, address offset and address list. Only this assembly assigns
 * them, through internal setters, and Addresses stays null until set.
 */
namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// Device regions device address
    /// FW_TLV_DEBUG_REGION_API_S_VER_1:RegionConfParams:DeviceMemory
    /// </summary>
    public class FwTlvTypeDbgDeviceAddress
    {
        public uint SizeInBytes { get; internal set; }
        public uint AddressOffset { get; internal  set; }
        public uint[] Addresses { get; internal  set; }

    }
}
