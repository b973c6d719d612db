/*
 * Serializes debug-dump regions into byte arrays in a type-length-value layout, with one extension
 * overload per kind of region payload. Most overloads start from the shared header block built by
 * the private EvdarenRegionHeader.ToTlvArray, then append their own payload and store the payload
 * size into RegionHeader.Length. They return the region type, that length and the body, in that
 * order. Each overload writes back into the object it is given: Length is always set, some also
 * set NumberOfRanges, and the FIFO overload also sets FifoData. Unsupported or empty input yields
 * an empty sequence instead of a partial record.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Evdaren.Data.Defs;
using Evdaren.Data.Dbg;
using Evdaren.Data.ErrorTable;
using Evdaren.Data.ErrorTable.Versions;
using Evdaren.Data.Fifo;
using Evdaren.Data.Formatter.File.Dump.Data;
using Evdaren.Data.Map;
using Evdaren.Data.Memory;
using Evdaren.Data.Memory.Special.Defs;
using Evdaren.Data.Notification;
using Evdaren.Data.Pci;
using Evdaren.Data.Software;

namespace Evdaren.Data.Region.Extensions
{
    using System;

    /// <summary>
    /// Values go through BitConverter.GetBytes, so multi-byte fields come out in the machine's byte
    /// order, which is little-endian on common platforms.
    /// </summary>
    public static class RegionExtensions
    {
        /// <summary>
        /// Produces two text lines, "RegionID=&lt;id&gt;" and "RegionType=&lt;type&gt;", each ended
        /// by the platform newline from AppendLine.
        /// </summary>
        public static string ToStringEvdarenFormat(this EvdarenRegionHeader header)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"RegionID={header.RegionId}");
            sb.AppendLine($"RegionType={header.RegionType}");
            return sb.ToString();
        }

        /// <summary>
        /// Emits the memory region as header block followed by one record per MemoryDataEntry: byte
        /// size, address or offset, a zero word, then the data words. NumberOfRanges and Length on
        /// the passed header are overwritten as a side effect.
        /// </summary>
        public static IEnumerable<byte> ToTlvArray(this EvdarenDumpData<IEnumerable<MemoryDataEntry>> memoryEvdarenDumpData)
        {
            // A missing header, null Data or an empty Data list all produce no output at all, not
            // a header with zero ranges.
            if (memoryEvdarenDumpData == null || memoryEvdarenDumpData.RegionHeader == null || !(memoryEvdarenDumpData.Data?.Any() ?? false))
            {
                return Enumerable.Empty<byte>();
            }

            // update number of ranges
            memoryEvdarenDumpData.RegionHeader.NumberOfRanges = memoryEvdarenDumpData.Data.Count();

            // get the region header TLV array
            List<byte> regionData = memoryEvdarenDumpData.RegionHeader.ToTlvArray();

            // If this is a special struct, take the data that we need from the memory and put it in the special struct
            if (memoryEvdarenDumpData.RegionHeader.RegionType == (byte)FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeSpecialStructAddress)
            {
                // Running byte offset of each range inside the special struct, used in place of
                // the device address. Ranges of 3 and 2 words get sizes 12 and 8 and offsets 0 and
                // 12.
                var dataOffset = 0;
                foreach (MemoryDataEntry fwTlvMemoryData in memoryEvdarenDumpData.Data)
                {
                    // Size is in bytes, four per data word, so it matches the bytes the inner loop
                    // appends.
                    var tlvDataSize = fwTlvMemoryData.Data.Count() * sizeof(uint);
                    regionData.AddRange(BitConverter.GetBytes(tlvDataSize));
                    regionData.AddRange(BitConverter.GetBytes(dataOffset));
                    regionData.AddRange(BitConverter.GetBytes(0));
                    foreach (uint dataUint in fwTlvMemoryData.Data)
                    {
                        regionData.AddRange(BitConverter.GetBytes(dataUint));
                    }

                    dataOffset += tlvDataSize;
                }
            }
            else
            {
                foreach (MemoryDataEntry fwTlvMemoryData in memoryEvdarenDumpData.Data)
                {
                    regionData.AddRange(BitConverter.GetBytes(fwTlvMemoryData.Data.Count() * sizeof(uint)));
                    regionData.AddRange(BitConverter.GetBytes(fwTlvMemoryData.Address));
                    regionData.AddRange(BitConverter.GetBytes(0));    // NO DATA TLV IN THE MIDDLE
                    foreach (uint dataUint in fwTlvMemoryData.Data)
                    {
                        regionData.AddRange(BitConverter.GetBytes(dataUint));
                    }
                }
            }

            // Length covers only the header block and range records. It excludes the type and
            // length fields written just below.
            memoryEvdarenDumpData.RegionHeader.Length = regionData.Count;

            // finally, create the return data, which include the region header TLV
            List<byte> returnData = new List<byte>();
            returnData.AddRange(BitConverter.GetBytes(memoryEvdarenDumpData.RegionHeader.RegionType));
            returnData.AddRange(BitConverter.GetBytes(memoryEvdarenDumpData.RegionHeader.Length));
            returnData.AddRange(regionData);
            return returnData;
        }

        /// <summary>
        /// Builds the software-info region. Unlike the other overloads it writes only the header
        /// version, not the shared header block with ID, range count and name. Data is read without
        /// a null check, so only a null wrapper or header is turned into empty output.
        /// </summary>
        public static IEnumerable<byte> ToTlvArray(this EvdarenDumpData<IEvdarenDumpSwInfo> swInfoDumpData)
        {
            if (swInfoDumpData == null || swInfoDumpData.RegionHeader == null)
            {
                return Enumerable.Empty<byte>();
            }

            List<byte> returnData = new List<byte>();
            returnData.AddRange(BitConverter.GetBytes(swInfoDumpData.RegionHeader.RegionType));

            List<byte> regionData = new List<byte>();
            regionData.AddRange(BitConverter.GetBytes(swInfoDumpData.RegionHeader.HeaderDescriptor.Version));
            regionData.AddRange(BitConverter.GetBytes(swInfoDumpData.Data.TriggerTimePoint));
            regionData.AddRange(BitConverter.GetBytes(swInfoDumpData.Data.TriggerReason));
            // ExternalEvdarenFile is a name that is parsed into ExternalEvdarenFileStatus. A
            // name that is not a member makes Enum.Parse throw, and the exception is not caught
            // here.
            regionData.AddRange(BitConverter.GetBytes((int)Enum.Parse(typeof(ExternalEvdarenFileStatus), swInfoDumpData.Data.ExternalEvdarenFile)));
            // The hardware type and the two PHY flags are merged into one int, each flag ORed in
            // through its mask from EvdarenDefs.
            int fwTlvDebugSwHwTypeInfo = swInfoDumpData.Data.HwType;
            if (swInfoDumpData.Data.PhyJacket)
            {
                fwTlvDebugSwHwTypeInfo |= EvdarenDefs.PhyJacketBitMask;
            }

            if (swInfoDumpData.Data.PhyCdb)
            {
                fwTlvDebugSwHwTypeInfo |= EvdarenDefs.PhyCdbBitMask;
            }

            // The merged hardware word is written after the build type, build subtype and step,
            // not at the point where it is computed.
            regionData.AddRange(BitConverter.GetBytes((int)swInfoDumpData.Data.uCodeBuildType));
            regionData.AddRange(BitConverter.GetBytes((int)swInfoDumpData.Data.uCodeBuildSubType));
            regionData.AddRange(BitConverter.GetBytes(swInfoDumpData.Data.HwStep));
            regionData.AddRange(BitConverter.GetBytes(fwTlvDebugSwHwTypeInfo));
            regionData.AddRange(BitConverter.GetBytes(swInfoDumpData.Data.RfIdflavor));
            regionData.AddRange(BitConverter.GetBytes(swInfoDumpData.Data.RfIdDash));
            regionData.AddRange(BitConverter.GetBytes(swInfoDumpData.Data.RfIdStep));
            regionData.AddRange(BitConverter.GetBytes(swInfoDumpData.Data.RfIdType));
            regionData.AddRange(BitConverter.GetBytes(swInfoDumpData.Data.LowerMacMajorVersion));
            regionData.AddRange(BitConverter.GetBytes(swInfoDumpData.Data.LowerMacMinorVersion));
            regionData.AddRange(BitConverter.GetBytes(swInfoDumpData.Data.UpperMacMajorVersion));
            regionData.AddRange(BitConverter.GetBytes(swInfoDumpData.Data.UpperMacMinorVersion));
            regionData.AddRange(BitConverter.GetBytes((int)swInfoDumpData.Data.DebugMonitorMode));
            // Each expected region ID sets one bit. IDs 1 and 3 give binary 1010, which is 10. C#
            // masks a long shift count to its low six bits, so only IDs 0 to 63 land on distinct
            // bits.
            long bitmask = 0;
            foreach (byte regionId in swInfoDumpData.Data.ExpectedRegionIDs)
            {
                bitmask |= (1L << regionId);
            }

            regionData.AddRange(BitConverter.GetBytes(bitmask));
            // The build tag is length-prefixed with no terminating NUL, unlike the region name in
            // the shared header. Encoding.ASCII turns characters outside ASCII into '?'.
            byte[] asciiTag = Encoding.ASCII.GetBytes(swInfoDumpData.Data.BuildTag);
            regionData.AddRange(BitConverter.GetBytes(asciiTag.Length));
            regionData.AddRange(asciiTag);

            // Entries of the unknown image type are dropped before counting, so the count written
            // next matches the records that follow.
            var imageNames = swInfoDumpData.Data.ImageTypesToImageNamesMap.Where(t => t.Item1 != FwTlvDebugImageType.FwTlvDebugImageTypeUnknown).ToList();
            var imageCount = imageNames.Count();
            regionData.AddRange(BitConverter.GetBytes(imageCount));
            // Each image record is its type as an int, the ASCII name length, then the name bytes.
            foreach (var (imageType, imageName) in imageNames)
            {
                regionData.AddRange(BitConverter.GetBytes((int)imageType));
                var bytes = Encoding.ASCII.GetBytes(imageName);
                regionData.AddRange(BitConverter.GetBytes(bytes.Length));
                regionData.AddRange(bytes);
            }

            // Here the body size is written straight from regionData.Count, and
            // RegionHeader.Length is left unchanged.
            returnData.AddRange(BitConverter.GetBytes(regionData.Count));
            returnData.AddRange(regionData);
            return returnData;
        }

        /// <summary>
        /// Writes one fixed-size record per map entry: the value size (four), the address, a zero
        /// word and the value. An empty MapData still yields a header with zero ranges.
        /// </summary>
        public static IEnumerable<byte> ToTlvArray(this EvdarenDumpData<IFwMapRegionData> mapEvdarenDumpData)
        {
            if (mapEvdarenDumpData == null)
            {
                return Enumerable.Empty<byte>();
            }

            // update number of ranges
            mapEvdarenDumpData.RegionHeader.NumberOfRanges = mapEvdarenDumpData.Data.MapData.Count();

            List<byte> regionData = mapEvdarenDumpData.RegionHeader.ToTlvArray();
            foreach (MapDataEntry fwTlvMapData in mapEvdarenDumpData.Data.MapData)
            {
                regionData.AddRange(BitConverter.GetBytes(sizeof(int)));
                regionData.AddRange(BitConverter.GetBytes(fwTlvMapData.Address));
                regionData.AddRange(BitConverter.GetBytes(0));
                regionData.AddRange(BitConverter.GetBytes(fwTlvMapData.Value));
            }

            mapEvdarenDumpData.RegionHeader.Length = regionData.Count;

            List<byte> returnData = new List<byte>();
            returnData.AddRange(BitConverter.GetBytes(mapEvdarenDumpData.RegionHeader.RegionType));
            returnData.AddRange(BitConverter.GetBytes(mapEvdarenDumpData.RegionHeader.Length));
            returnData.AddRange(regionData);
            return returnData;
        }

        /// <summary>
        /// Emits a notification region whose fixed part sits between the header block and the raw
        /// notification bytes. Null or empty notification data gives empty output.
        /// </summary>
        public static IEnumerable<byte> ToTlvArray(this EvdarenDumpData<IFwNotificationRegionData> fwNotificationData)
        {
            if (fwNotificationData == null || fwNotificationData.RegionHeader == null || !(fwNotificationData.Data.NotificationData?.Any() ?? false))
            {
                return Enumerable.Empty<byte>();
            }

            List<byte> regionData = fwNotificationData.RegionHeader.ToTlvArray();
            // The count is the number of notification bytes.
            regionData.AddRange(BitConverter.GetBytes(fwNotificationData.Data.NotificationData.Count()));
            regionData.Add((byte)fwNotificationData.Data.GroupId);
            regionData.Add((byte)fwNotificationData.Data.CmdId);
            // These four plus two zero bytes follow the two one-byte IDs, so the fixed part is 4 +
            // 1 + 1 + 4 + 2 = 12 bytes.
            regionData.AddRange(BitConverter.GetBytes(0));
            regionData.AddRange(BitConverter.GetBytes((short)0));
            regionData.AddRange(fwNotificationData.Data.NotificationData);
            fwNotificationData.RegionHeader.Length = regionData.Count;

            List<byte> returnData = new List<byte>();
            returnData.AddRange(BitConverter.GetBytes(fwNotificationData.RegionHeader.RegionType));
            returnData.AddRange(BitConverter.GetBytes(fwNotificationData.RegionHeader.Length));
            returnData.AddRange(regionData);
            return returnData;
        }

        /// <summary>
        /// Serializes a debug-buffer region as four header values, a pointer slot and the raw
        /// buffer bytes. Output is empty when there are no buffer bytes.
        /// </summary>
        public static IEnumerable<byte> ToTlvArray(this EvdarenDumpData<IDbgmFwRegionData> dbgmData)
        {
            if (dbgmData == null || dbgmData.RegionHeader == null || !(dbgmData.Data.DbgmDataBytes?.Any() ?? false))
            {
                return Enumerable.Empty<byte>();
            }

            List<byte> regionData = dbgmData.RegionHeader.ToTlvArray();
            regionData.AddRange(BitConverter.GetBytes(dbgmData.Data.HeaderData.CurrentFragment));
            regionData.AddRange(BitConverter.GetBytes(dbgmData.Data.HeaderData.DbgWrapsCount));
            regionData.AddRange(BitConverter.GetBytes(dbgmData.Data.HeaderData.CurrentFragmentOffset));
            regionData.AddRange(BitConverter.GetBytes(dbgmData.Data.HeaderData.RangeSize));
            // Only the debug-buffer region type carries a real base pointer, followed by a zero
            // int. Any other type gets an eight-byte zero in that slot.
            if (dbgmData.RegionHeader.RegionType == (byte)FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDbgBuffer)
            {
                regionData.AddRange(BitConverter.GetBytes(dbgmData.Data.HeaderData.DbgBasePointer));
                regionData.AddRange(BitConverter.GetBytes(0));
            }
            else
            {
                regionData.AddRange(BitConverter.GetBytes(0UL));
            }

            regionData.AddRange(dbgmData.Data.DbgmDataBytes);
            dbgmData.RegionHeader.Length = regionData.Count;

            List<byte> returnData = new List<byte>();
            returnData.AddRange(BitConverter.GetBytes(dbgmData.RegionHeader.RegionType));
            returnData.AddRange(BitConverter.GetBytes(dbgmData.RegionHeader.Length));
            returnData.AddRange(regionData);
            return returnData;
        }

        /// <summary>
        /// Serializes an LMAC or UMAC error table, tagged with a version number chosen from the
        /// exact runtime type of ErrorTable.
        /// </summary>
        public static IEnumerable<byte> ToTlvArray(this EvdarenDumpData<IFwErrorTableRegionData> errorTableData)
        {
            if (errorTableData == null || errorTableData.RegionHeader == null || errorTableData.Data?.ErrorTable == null)
            {
                return Enumerable.Empty<byte>();
            }

            int errorTableVersion;
            // The region type and the table type must agree. An LMAC region needs
            // LmacErrorTableVersion4, which gives version 4, and a UMAC region needs
            // UmacErrorTableVersion2, which gives version 2. Every other pairing returns empty.
            switch ((FwEvdarenDbgRegionTypes)errorTableData.RegionHeader.RegionType)
            {
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeLmacErrorTable:
                    // GetType equality matches only that exact class, so a derived class falls
                    // through to the empty result.
                    if (errorTableData.Data.ErrorTable.GetType() == typeof(LmacErrorTableVersion4))
                    {
                        errorTableVersion = 4;
                    }
                    else
                    {
                        // if not recognizing the structure, we are not sending anything.
                        return Enumerable.Empty<byte>();
                    }

                    break;
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeUmacErrorTable:
                    if (errorTableData.Data.ErrorTable.GetType() == typeof(UmacErrorTableVersion2))
                    {
                        errorTableVersion = 2;
                    }
                    else
                    {
                        return Enumerable.Empty<byte>();
                    }

                    break;
                default:
                    return Enumerable.Empty<byte>();
            }

            List<byte> regionData = errorTableData.RegionHeader.ToTlvArray();
            regionData.AddRange(BitConverter.GetBytes(errorTableVersion));
            // This sequence is lazy and is enumerated twice, once by Count and once by AddRange,
            // so the source words are converted twice.
            IEnumerable<byte> errorTableBytes = errorTableData.Data.MemoryData.Data.SelectMany(BitConverter.GetBytes);
            // The size field is the number of table bytes, placed before the address and a zero
            // word, as in the memory overload.
            regionData.AddRange(BitConverter.GetBytes(errorTableBytes.Count()));
            regionData.AddRange(BitConverter.GetBytes(errorTableData.Data.MemoryData.Address));
            regionData.AddRange(BitConverter.GetBytes(0));
            regionData.AddRange(errorTableBytes);

            errorTableData.RegionHeader.Length = regionData.Count;

            List<byte> returnData = new List<byte>();
            returnData.AddRange(BitConverter.GetBytes(errorTableData.RegionHeader.RegionType));
            returnData.AddRange(BitConverter.GetBytes(errorTableData.RegionHeader.Length));
            returnData.AddRange(regionData);
            return returnData;
        }

        /// <summary>
        /// Encodes an error table as a special-device-memory region instead of an error-table
        /// region. The address type and version are packed as two ushorts in place of the single
        /// int version.
        /// </summary>
        public static IEnumerable<byte> ToSpecialDeviceMemoryTlvArray(this EvdarenDumpData<IFwErrorTableRegionData> errorTableData)
        {
            if (errorTableData == null || errorTableData.RegionHeader == null || errorTableData.Data?.ErrorTable == null)
            {
                return Enumerable.Empty<byte>();
            }

            // Only the special-device-memory region type is accepted here, whatever the table type
            // is.
            if (errorTableData.RegionHeader.RegionType != (byte)FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeSpecialDeviceMemory)
            {
                return Enumerable.Empty<byte>();
            }

            ushort specialDeviceAddrType;
            ushort errorTableVersion;
            // The table's exact runtime type picks both the address-type code and the version.
            // Unrecognized table types return empty.
            if (errorTableData.Data.ErrorTable.GetType() == typeof(LmacErrorTableVersion4))
            {
                specialDeviceAddrType = (ushort)SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeLmac1ErrorTable;
                errorTableVersion = 4;
            }
            else if (errorTableData.Data.ErrorTable.GetType() == typeof(UmacErrorTableVersion2))
            {
                specialDeviceAddrType = (ushort)SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeUmacErrorTable;
                errorTableVersion = 2;
            }
            else
            {
                return Enumerable.Empty<byte>();
            }

            List<byte> regionData = errorTableData.RegionHeader.ToTlvArray();
            regionData.AddRange(BitConverter.GetBytes(specialDeviceAddrType));
            regionData.AddRange(BitConverter.GetBytes(errorTableVersion));
            IEnumerable<byte> errorTableBytes = errorTableData.Data.MemoryData.Data.SelectMany(BitConverter.GetBytes);
            regionData.AddRange(BitConverter.GetBytes(errorTableBytes.Count()));
            regionData.AddRange(BitConverter.GetBytes(errorTableData.Data.MemoryData.Address));
            regionData.AddRange(BitConverter.GetBytes(0));
            regionData.AddRange(errorTableBytes);

            errorTableData.RegionHeader.Length = regionData.Count;

            List<byte> returnData = new List<byte>();
            returnData.AddRange(BitConverter.GetBytes(errorTableData.RegionHeader.RegionType));
            returnData.AddRange(BitConverter.GetBytes(errorTableData.RegionHeader.Length));
            returnData.AddRange(regionData);
            return returnData;
        }

        /// <summary>
        /// Encodes TX FIFO configuration as a special-device-memory region. After a fixed block of
        /// memory type, reserved, size, base address and a zero word, it lays out all FIFO
        /// parameters first and then all register snapshots.
        /// </summary>
        public static IEnumerable<byte> ToSpecialDeviceMemoryTlvArray(this EvdarenDumpData<IFwTxFifoConfigRegion> txFifoConfigRegionData)
        {
            if (txFifoConfigRegionData == null || txFifoConfigRegionData.RegionHeader == null)
            {
                return Enumerable.Empty<byte>();
            }

            if (txFifoConfigRegionData.RegionHeader.RegionType != (int)FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeSpecialDeviceMemory)
            {
                return Enumerable.Empty<byte>();
            }

            List<byte> regionData = txFifoConfigRegionData.RegionHeader.ToTlvArray();
            ushort reserved = 0;
            regionData.AddRange(BitConverter.GetBytes((ushort)txFifoConfigRegionData.Data.SpecialMemoryType));
            regionData.AddRange(BitConverter.GetBytes(reserved));
            regionData.AddRange(BitConverter.GetBytes(txFifoConfigRegionData.Data.Size));
            regionData.AddRange(BitConverter.GetBytes(txFifoConfigRegionData.Data.BaseAddress));
            regionData.AddRange(BitConverter.GetBytes(0));

            // Two buffers keep the parameter and register data grouped by kind. With FIFOs 0 and 1
            // the output is base0, size0, base1, size1, then the four pointers of FIFO 0, then the
            // four pointers of FIFO 1.
            List<byte> fifoParams = new List<byte>();
            List<byte> registerData = new List<byte>();

            foreach (TxFifoConfigParam txFifoConfig in txFifoConfigRegionData.Data.TxFifoConfigParams)
            {
                fifoParams.AddRange(BitConverter.GetBytes(txFifoConfig.FifoParams.BaseAddress));
                fifoParams.AddRange(BitConverter.GetBytes(txFifoConfig.FifoParams.Size));
                registerData.AddRange(BitConverter.GetBytes(txFifoConfig.FifoRegisterDataEntry.WrPtr));
                registerData.AddRange(BitConverter.GetBytes(txFifoConfig.FifoRegisterDataEntry.HBusWrPtr));
                registerData.AddRange(BitConverter.GetBytes(txFifoConfig.FifoRegisterDataEntry.RdPtr));
                registerData.AddRange(BitConverter.GetBytes(txFifoConfig.FifoRegisterDataEntry.FencePtr));
            }

            // Parameters go before registers, so a reader finds the register block at a known
            // offset once it knows the number of FIFOs.
            regionData.AddRange(fifoParams);
            regionData.AddRange(registerData);

            txFifoConfigRegionData.RegionHeader.Length = regionData.Count;

            List<byte> returnData = new List<byte>();
            returnData.AddRange(BitConverter.GetBytes(txFifoConfigRegionData.RegionHeader.RegionType));
            returnData.AddRange(BitConverter.GetBytes(txFifoConfigRegionData.RegionHeader.Length));
            returnData.AddRange(regionData);
            return returnData;
        }

        /// <summary>
        /// Writes the PCI config bytes as a count, two zero ints and the raw bytes. A null or empty
        /// config list gives empty output.
        /// </summary>
        public static IEnumerable<byte> ToTlvArray(this EvdarenDumpData<IPciIOsfRegionData> pciIOsfData)
        {
            if (pciIOsfData == null || pciIOsfData.RegionHeader == null || !(pciIOsfData.Data.PciIOsfConfigData?.Data?.Any() ?? false))
            {
                return Enumerable.Empty<byte>();
            }

            List<byte> regionData = pciIOsfData.RegionHeader.ToTlvArray();
            regionData.AddRange(BitConverter.GetBytes(pciIOsfData.Data.PciIOsfConfigData.Data.Count()));
            regionData.AddRange(BitConverter.GetBytes(0));
            regionData.AddRange(BitConverter.GetBytes(0));
            regionData.AddRange(pciIOsfData.Data.PciIOsfConfigData.Data);
            pciIOsfData.RegionHeader.Length = regionData.Count;

            List<byte> returnData = new List<byte>();
            returnData.AddRange(BitConverter.GetBytes(pciIOsfData.RegionHeader.RegionType));
            returnData.AddRange(BitConverter.GetBytes(pciIOsfData.RegionHeader.Length));
            returnData.AddRange(regionData);
            return returnData;
        }

        /// <summary>
        /// Writes one record per FIFO: a byte length, the FIFO index, the register count, the
        /// register address/value pairs, then the FIFO contents.
        /// </summary>
        public static IEnumerable<byte> ToTlvArray(this EvdarenDumpData<IFwFifoRegionData> fifoData)
        {
            if (fifoData == null || fifoData.RegionHeader == null || !(fifoData.Data?.FiFoDataEntries?.Any() ?? false))
            {
                return Enumerable.Empty<byte>();
            }

            List<byte> regionData = fifoData.RegionHeader.ToTlvArray();

            foreach (FiFoDataEntry fifoEntry in fifoData.Data.FiFoDataEntries)
            {
                // Entry length counts register pairs at eight bytes each plus the FIFO data bytes,
                // and not the length, index and count fields themselves. Three registers and 100
                // data bytes give 24 + 100 = 124.
                int fifoEntryLength = (fifoEntry.FifoData?.Count() ?? 0) + (fifoEntry.Registers.Count() * (sizeof(uint) * 2));
                regionData.AddRange(BitConverter.GetBytes(fifoEntryLength));
                regionData.AddRange(BitConverter.GetBytes(fifoEntry.FifoIndex));
                regionData.AddRange(BitConverter.GetBytes(fifoEntry.Registers.Count()));
                IEnumerable<byte> registerData =
                    fifoEntry.Registers.SelectMany(register => BitConverter.GetBytes(register.Address).Concat(BitConverter.GetBytes(register.Value)));
                regionData.AddRange(registerData);

                // A null FifoData is replaced by an empty sequence and stored back on the entry,
                // so the caller's object changes.
                regionData.AddRange(fifoEntry.FifoData = fifoEntry.FifoData ?? Enumerable.Empty<byte>());
            }

            fifoData.RegionHeader.Length = regionData.Count;

            List<byte> returnData = new List<byte>();
            returnData.AddRange(BitConverter.GetBytes(fifoData.RegionHeader.RegionType));
            returnData.AddRange(BitConverter.GetBytes(fifoData.RegionHeader.Length));
            returnData.AddRange(regionData);
            return returnData;
        }

        /// <summary>
        /// Builds the header block shared by most overloads: descriptor version, region ID, range
        /// count, name length, then the name. Callers must set NumberOfRanges before calling it,
        /// because the value is read here.
        /// </summary>
        private static List<byte> ToTlvArray(this EvdarenRegionHeader regionHeader)
        {
            List<byte> returnData = new List<byte>();
            returnData.AddRange(BitConverter.GetBytes(regionHeader.HeaderDescriptor.Version));
            returnData.AddRange(BitConverter.GetBytes(regionHeader.RegionId));
            returnData.AddRange(BitConverter.GetBytes(regionHeader.NumberOfRanges));
            // A NUL is appended to the name and counted in the length, so the name "ABC" is
            // written as 4 bytes with length 4.
            byte[] regionName = Encoding.ASCII.GetBytes($"{regionHeader.HeaderDescriptor.RegionName}\0");
            returnData.AddRange(BitConverter.GetBytes(regionName.Length));
            returnData.AddRange(regionName);
            return returnData;
        }
    }
}
