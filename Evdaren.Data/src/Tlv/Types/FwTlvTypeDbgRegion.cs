/*
 * Decodes a debug region payload into a header, an id, a type and a name. When the payload reaches
 * 64 bytes, it then reads a parameter block whose layout depends on the type. The constructor sets
 * RegionType before it calls GetRegionConfigParams, because the switch there reads that property.
 * Each fixed field before the block has its own length guard. Reads inside the block rely on the
 * single 64-byte guard, and the address tails are bounded by their loops. RegionConfParams is
 * created by its initializer before the constructor body runs, so the switch writes into an
 * existing object.
 */
using System;
using System.Text;
using Evdaren.Data.Defs;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// Debug region: header (8), region id (4), region type (4), a 32-byte name, then type-specific
    /// parameters from byte 48.
    /// </summary>
    [FwTlvType(FwTlvTypes.FwTlvTypeDbgRegion)]
    [FwTlvStructName("FW_TLV_DEBUG_REGION_API_S_VER_1")]
    public class FwTlvTypeDbgRegion : FwTlvTypeBase, IFwTlvTypeDebugStruct
    {
        /// <summary>
        /// Always allocated. Only the member that matches RegionType is filled, and the rest stay
        /// null.
        /// </summary>
        public FwTlvTypeDbgRegionConfig RegionConfParams { get; } = new FwTlvTypeDbgRegionConfig();

        internal FwTlvTypeDbgRegion(byte[] byteArray)
        {
            // The index advances after every field whether or not it was read, so later fields
            // keep their fixed offsets.
            int localIndex = 0;
            DbgHeader = new FwTlvTypeDbgHeader();
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                DbgHeader.TlvDataVersion = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                DbgHeader.Domain = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);

            if (byteArray.Length >= localIndex + sizeof(UInt32))
                RegionId = BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            // The raw word is cast without a range check, so any value reaches the switch. A
            // payload shorter than 16 bytes leaves RegionType at the enum's zero value.
            if (byteArray.Length >= localIndex + sizeof(UInt32))
                RegionType = (FwEvdarenDbgRegionTypes)BitConverter.ToUInt32(byteArray, localIndex);
            localIndex += sizeof(UInt32);
            // Replace strips every NUL, including interior ones, not only the padding. A payload
            // shorter than 48 bytes leaves RegionName null.
            if (byteArray.Length >= localIndex + 32)
                RegionName = Encoding.UTF8.GetString(byteArray, localIndex, 32).Replace("\0", string.Empty);
            // After this step the index is always 48, even when the name was skipped, which is why
            // GetRegionConfigParams can start at a hard-coded offset.
            localIndex += 32;
            // Parameters are parsed only when at least 16 bytes follow the name, meaning a payload
            // of 64 bytes or more.
            if (byteArray.Length >= localIndex + 16)
                GetRegionConfigParams(byteArray);
        }
        /// <summary>
        /// Created before any read, so it is never null, even for an empty payload.
        /// </summary>
        public FwTlvTypeDbgHeader DbgHeader { get; }

        public uint RegionId { get; }
        public FwEvdarenDbgRegionTypes RegionType { get;}
        public String RegionName { get; }

        /// <summary>
        /// Decodes the parameter block at the fixed offset 48, which equals 8 + 4 + 4 + 32. The
        /// parsed RegionType selects which member is set. An unrecognised type throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void GetRegionConfigParams(byte[] byteArray)
        {
            // This must stay equal to the constructor's index after the name. Changing the fixed
            // layout above means changing this value too.
            int localIndex = 48;
            // One counter serves both address loops, and only one of them runs per call.
            int j = 0;
            switch (RegionType)
            {
                // These types carry no parameters, so every member of RegionConfParams stays null.
                case FwEvdarenDbgRegionTypes.FwDebugTlvRegionTypeInvalid:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeFwRspOrNotification:
                    break;
                // A single word at offset 48. The bytes from 52 to 63 are ignored.
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeTlv:
                    RegionConfParams.TlvOutputBitMask = BitConverter.ToUInt32(byteArray, localIndex);
                    break;
                // Three words at offsets 48, 52 and 56, all within the 64-byte guard.
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeInternalBuffer:
                    RegionConfParams.InternalBuffer = new FwTlvTypeDbgRegionInternalBuffer()
                    {
                        AllocationId = BitConverter.ToUInt32(byteArray, localIndex),
                        BaseAddress = BitConverter.ToUInt32(byteArray, localIndex + 4),
                        SizeInBytes = BitConverter.ToUInt32(byteArray, localIndex + 8)
                    };
                    break;
                // For example, a 64-byte DRAM region sets only DramAllocationId, from bytes 48 to
                // 51.
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDramBuffer:
                    RegionConfParams.DramAllocationId = BitConverter.ToUInt32(byteArray, localIndex);
                    break;
                // The Tx and Rx FIFO types share one layout: ids at 48 and 52, the skip flag at
                // 56, the offset at 60, then addresses from 64.
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDeviceTxFifo:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDeviceRxFifo:
                    RegionConfParams.Fifos = new FwTlvTypeDbgRegionFifos();
                    j = 0;
                    // Only indices 0 and 1 of FifoIds are written here.
                    RegionConfParams.Fifos.FifoIds[0] = BitConverter.ToUInt32(byteArray, localIndex);
                    localIndex += 4;
                    RegionConfParams.Fifos.FifoIds[1] = BitConverter.ToUInt32(byteArray, localIndex);
                    localIndex += 4;

                    RegionConfParams.Fifos.SkipFifoDataExtraction = BitConverter.ToUInt32(byteArray, localIndex);
                    localIndex += 4;
                    RegionConfParams.Fifos.AddressOffset = BitConverter.ToUInt32(byteArray, localIndex);
                    localIndex += 4;
                    // The address count is the whole words left after two FIFO ids, the skip flag
                    // and the offset. A 72-byte payload gives (72-64)/4 = 2.
                    RegionConfParams.Fifos.Addresses = new uint[(byteArray.Length - localIndex) /4];

                    // The loop stops at the last complete word, matching the array size.
                    while (localIndex + 4 <= byteArray.Length)
                    {
                        RegionConfParams.Fifos.Addresses[j] = BitConverter.ToUInt32(byteArray, localIndex);
                        localIndex += 4;
                        j++;
                    }
                    break;
                // Both error table types read four words at offsets 48 to 60. Anything after byte
                // 64 is ignored, so the index is not advanced after the last read.
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeLmacErrorTable:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeUmacErrorTable:
                    RegionConfParams.ErrorTable = new FwTlvTypeDbgRegionErrorTableInternal();
                    RegionConfParams.ErrorTable.StructVersion = BitConverter.ToUInt32(byteArray, localIndex);
                    localIndex += 4;
                    RegionConfParams.ErrorTable.BaseAddress = BitConverter.ToUInt32(byteArray, localIndex);
                    localIndex += 4;
                    RegionConfParams.ErrorTable.SizeInBytes = BitConverter.ToUInt32(byteArray, localIndex);
                    localIndex += 4;
                    RegionConfParams.ErrorTable.AddressOffset = BitConverter.ToUInt32(byteArray, localIndex);
                    break;
                // All eight types share one layout: size at 48, offset at 52, then addresses from
                // 56. A 64-byte payload gives exactly two addresses.
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDeviceMemory:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDevicePeripheryMac:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDevicePeripheryPhy:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDevicePeripheryAux:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeVm:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeCsr:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDramImr:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypePciIOsfConfig:
                    RegionConfParams.DeviceAddr = new FwTlvTypeDbgDeviceAddress();
                    RegionConfParams.DeviceAddr.SizeInBytes = BitConverter.ToUInt32(byteArray, localIndex);
                    localIndex += 4;
                    RegionConfParams.DeviceAddr.AddressOffset = BitConverter.ToUInt32(byteArray, localIndex);
                    localIndex += 4;
                    // Count follows the same rule as above, taken after size and offset. A 72-byte
                    // payload gives (72-56)/4 = 4.
                    RegionConfParams.DeviceAddr.Addresses = new uint[(byteArray.Length - localIndex) / 4];

                    // j is still 0 here from its declaration, because only one case runs per call.
                    while (localIndex + 4 <= byteArray.Length)
                    {
                        RegionConfParams.DeviceAddr.Addresses[j] = BitConverter.ToUInt32(byteArray, localIndex);
                        localIndex += 4;
                        j++;
                    }
                    break;
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeSpecialDeviceMemory:
                    // Its reads end at byte 64, which the caller's 64-byte guard covers.
                    RegionConfParams.SpecialDeviceAddr = new FwTlvTypeDbgRegionSpecialDeviceAddress();
                    // Absolute offsets: 16-bit type at 48, 16-bit struct version at 50, then base,
                    // size and offset words at 52, 56 and 60.
                    RegionConfParams.SpecialDeviceAddr.SpecialAddrType = BitConverter.ToUInt16(byteArray, 48);
                    RegionConfParams.SpecialDeviceAddr.SpecialStructVersion = BitConverter.ToUInt16(byteArray, 50);
                    RegionConfParams.SpecialDeviceAddr.BaseAddress = BitConverter.ToUInt32(byteArray, 52);
                    RegionConfParams.SpecialDeviceAddr.SizeInBytes = BitConverter.ToUInt32(byteArray, 56);
                    RegionConfParams.SpecialDeviceAddr.AddressOffset = BitConverter.ToUInt32(byteArray, 60);
                    break;
                // The exception propagates out of the constructor, so a payload of 64 bytes or
                // more with an unlisted type produces no object.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
