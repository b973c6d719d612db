/*
 * Parses a binary debug dump file into a list of typed region records.
 * GetAllEvdarenDataFromDumpFile checks the file with the detector, reads it whole, and walks a
 * sequence of type/length/body records starting at byte 8. Each body goes to
 * CreateLinuxEvdarenImageData, which reads the common region header and dispatches on the region
 * type to one decoder. Each decoder walks its own byte array with a running offset, mostly as
 * length, address, padding and payload per range. One TxFiFoFromSpecialRegionContainer is shared
 * across the walk; TX FIFO config and device memory regions are fed into it, and only after the
 * loop is it asked for TX FIFO data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Evdaren.Data.Defs;
using Evdaren.Data.Dbg;
using Evdaren.Data.ErrorTable.Provider;
using Evdaren.Data.ErrorTable.Versions;
using Evdaren.Data.Fifo;
using Evdaren.Data.Fifo.Container;
using Evdaren.Data.Formatter.File.Dump.Data;
using Evdaren.Data.ImageParser.EvdarenImageDetector;
using Evdaren.Data.Map;
using Evdaren.Data.Memory;
using Evdaren.Data.Memory.Special.Defs;
using Evdaren.Data.Notification;
using Evdaren.Data.Region;
using Evdaren.Data.Software;
using Evdaren.Data.Pci;
using Evdaren.Data.Pci.Data;

namespace Evdaren.Data.ImageParser.Parser
{
    /// <summary>
    /// Holds no per-parse state beyond the injected detector, so one instance can parse several
    /// files; each call builds its own container and result list.
    /// </summary>
    public class EvdarenImageParser : IEvdarenImageParser
    {
        /// <summary>
        /// Only consulted once per parse, to accept or reject the file before any bytes are read.
        /// </summary>
        private readonly IEvdarenDumpImageDetector m_LinuxDumpImageDetector;

        /// <summary>
        /// Public entry point that wires the parser to the default detector.
        /// </summary>
        public static IEvdarenImageParser CreateNew()
        {
            return new EvdarenImageParser(EvdarenDumpImageDetector.CreateNew());
        }

        /// <summary>
        /// Internal constructor so a different detector can be supplied in place of the default
        /// one.
        /// </summary>
        internal EvdarenImageParser(IEvdarenDumpImageDetector evdarenDumpImageDetector)
        {
            m_LinuxDumpImageDetector = evdarenDumpImageDetector;
        }

        /// <summary>
        /// Returns one record per non-empty region in file order, except that TX FIFO regions may
        /// be replaced and moved to the end when out-of-band TX FIFO data exists.
        /// </summary>
        public IEnumerable<EvdarenDumpData<IFwRegionData>> GetAllEvdarenDataFromDumpFile(string dumpFilePath)
        {
            // The file is accepted if any one of the three detector checks passes; only when all
            // three fail is InvalidDataException thrown.
            if (!m_LinuxDumpImageDetector.IsWifiEvdarenDumpImage(dumpFilePath) && !m_LinuxDumpImageDetector.IsBtEvdarenDumpImage(dumpFilePath) && !m_LinuxDumpImageDetector.IsMfuartEvdarenDumpImage(dumpFilePath))
            {
                throw new InvalidDataException(dumpFilePath + " is not evdaren format");
            }

            // The whole file is held in memory because every decoder addresses it by absolute
            // offset.
            var alldumpBytes = File.ReadAllBytes(dumpFilePath);

            List<EvdarenDumpData<IFwRegionData>> regionData = new List<EvdarenDumpData<IFwRegionData>>();

            // Created per call and passed down so config regions and device memory seen anywhere
            // in the file can be combined after the loop.
            var txFiFoFromSpecialRegionContainer = TxFiFoFromSpecialRegionContainer.CreateNew();

            int startIndex = 8; // Starting index , 8 bytes , since first 2 (uint) dword is coming from the other array.

            // Each pass reads a 4-byte type at the current offset; if fewer than 4 bytes remain,
            // BitConverter throws ArgumentException rather than the loop ending quietly.
            while (startIndex < alldumpBytes.Length)
            {
                var regionType = (FwEvdarenDbgRegionTypes) BitConverter.ToInt32(alldumpBytes, startIndex);
                startIndex += 4;

                // An empty TLV consumes only its 4-byte type field, with no length or body, so the
                // next record starts right after it.
                if (regionType == FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeEmptyTlv) continue;

                // The length covers the body including its leading version dword, so adding it
                // after the 4-byte length field lands exactly on the next record; for example a
                // length of 0x40 at offset 12 moves the next record to offset 80.
                var lengthIncludingVersionField = ReadLength(alldumpBytes, startIndex);

                startIndex += 4;

                // The body offset is passed as-is; the record builder reads the version from it
                // and never changes this loop's offset.
                regionData.Add(CreateLinuxEvdarenImageData(regionType, lengthIncludingVersionField, startIndex, alldumpBytes, txFiFoFromSpecialRegionContainer));

                startIndex += lengthIncludingVersionField;
            }

            // The replacement only happens when at least one TX FIFO config region was decoded;
            // without it the in-band TX FIFO regions are returned unchanged.
            if (regionData.FirstOrDefault(data => data.Data is IFwTxFifoConfigRegion) != null)
            {
                var txFiFoOutOfBand = txFiFoFromSpecialRegionContainer.GetTxFifoRegionData();
                // If the container yields nothing, the in-band TX FIFO records are kept rather
                // than dropped.
                if (txFiFoOutOfBand.Any())
                {
                    // All in-band TX FIFO regions are removed before the container's records are
                    // appended, so the two sources never appear together.
                    regionData = regionData.Where(data => !(data.Data is IFwTxFifoRegionData)).ToList();
                    regionData.AddRange(txFiFoOutOfBand);
                }
            }

            return regionData;
        }

        /// <summary>
        /// The body layout is version, then either image-info fields or region id, range count,
        /// name length, name and payload. For a 16-byte name the header spans 4+4+4+4+16 = 32
        /// bytes, so the payload is length - 32 bytes.
        /// </summary>
        private EvdarenDumpData<IFwRegionData> CreateLinuxEvdarenImageData(FwEvdarenDbgRegionTypes fwRegionType, int length, int startIndex, byte[] dumpData, ITxFiFoFromSpecialRegionContainer container)
        {
            var version = BitConverter.ToInt32(dumpData, startIndex);

            // lengthBytes tracks how far into the body the header has been read and is also
            // subtracted from length to size the payload.
            var lengthBytes = 4; // skipping version;

            EvdarenDumpData<IFwRegionData> imageData;

            if (fwRegionType == FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeImageInfo)
            {
                // Image-info bodies have no region id or name, so parsing continues directly after
                // the version.
                imageData = CreateSwInfoImageData(version, length, startIndex + lengthBytes, dumpData);
            }
            else
            {
                var regionId = BitConverter.ToInt32(dumpData, startIndex + lengthBytes);

                lengthBytes += 4;

                var numberOfRanges = BitConverter.ToInt32(dumpData, startIndex + lengthBytes);

                lengthBytes += 4;

                var regionNameLength = ReadLength(dumpData, startIndex + lengthBytes);

                lengthBytes += 4;

                // The name field is fixed by its length prefix, and trailing NUL padding is
                // removed from the decoded text.
                var regionName = Encoding.ASCII.GetString(dumpData, startIndex + lengthBytes, regionNameLength).TrimEnd('\0');

                lengthBytes += regionNameLength;

                // Take stops at the end of the array, so a body shorter than its declared length
                // yields a shorter payload instead of an exception here.
                var fwEvdarenRegionData = dumpData.Skip(startIndex + lengthBytes).Take(length - lengthBytes).ToArray();

                // The header keeps the full length including the version field, not the payload
                // size.
                var regionHeader = GetRegionHeaderData(version, length, regionId, fwRegionType, numberOfRanges, regionName);

                // For region types without a decoder the result's Data is null; the later type
                // checks in the caller handle null.
                var regionData = GetRegionData(fwRegionType, numberOfRanges, fwEvdarenRegionData, container);

                imageData = new EvdarenDumpData<IFwRegionData>()
                {
                    RegionHeader = regionHeader,
                    Data = regionData
                };

                // Added for compatibility with special device region addresses while having Lamc dump.
                var txFifoConfigRegion = regionData as IFwTxFifoConfigRegion;
         
                // Config regions are registered after the record is built so the container
                // receives the same header instance that is in the result list.
                if (txFifoConfigRegion != null)
                {
                    container.AddFwTxFifoConfigRegionData(regionHeader, txFifoConfigRegion);
                }
            }

            return imageData;
        }

        /// <summary>
        /// Rejects negative values so offset arithmetic built on a length cannot step backwards;
        /// for example bytes FF FF FF FF read as -1 and throw with the offending offset.
        /// </summary>
        private static int ReadLength(byte[] data, int index)
        {
            var length = BitConverter.ToInt32(data, index);

            if (length < 0)
            {
                throw new InvalidDataException("Negative length " + length + " at offset " + index);
            }

            return length;
        }

        /// <summary>
        /// Builds the header shared by all region kinds; the type enum is stored as its integer
        /// value.
        /// </summary>
        private EvdarenRegionHeader GetRegionHeaderData(int version, int length, int regionId, FwEvdarenDbgRegionTypes fwRegionType, int numberOfRanges, string regionName)
        {
            return new EvdarenRegionHeader
            {
                RegionId = regionId,
                Length = length,
                RegionType = (int)fwRegionType,
                NumberOfRanges = numberOfRanges,
                HeaderDescriptor = new EvdarenRegionHeaderDescriptor
                {
                    Version = version,
                    RegionName = regionName
                }
            };
        }

        /// <summary>
        /// Image-info records get a fixed header of region id -1, one range and the name
        /// "dump_info", since the body carries none of these fields.
        /// </summary>
        private EvdarenDumpData<IFwRegionData> CreateSwInfoImageData(int version, int length, int startIndex, byte[] dumpData)
        {
            return new EvdarenDumpData<IFwRegionData>()
            {
                RegionHeader = GetRegionHeaderData(version, length, -1, FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeImageInfo, 1, "dump_info"),
                Data = GetFwSwInfo(startIndex, dumpData)
            };
        }

        /// <summary>
        /// Chooses the decoder by region type; only DeviceMemory regions receive the shared
        /// container, so only they contribute memory data to the TX FIFO replacement.
        /// </summary>
        private IFwRegionData GetRegionData(FwEvdarenDbgRegionTypes fwRegionType, int numberOfRanges, byte[] regionData, ITxFiFoFromSpecialRegionContainer container)
        {
            switch (fwRegionType)
            {

                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeInternalBuffer:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDramBuffer:
                    // Internal and DRAM buffers share one decoder; the flag only decides whether
                    // per-range addresses are read.
                    return GetDebugMonitorData(numberOfRanges, regionData, fwRegionType == FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDramBuffer);
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDeviceTxFifo:
                    return GetFifoData<FwTxFiFoRegionData>(numberOfRanges, regionData);
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDeviceRxFifo:
                    return GetFifoData<FwRxFiFoRegionData>(numberOfRanges, regionData);
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDeviceMemory:
                    return GetDeviceMemoryData<FwMemoryRegionData>(numberOfRanges, regionData, container);
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeVm:
                    // Virtual memory uses the same layout as device memory but a different result
                    // type and no container.
                    return GetDeviceMemoryData<FwVirtualMemoryRegionData>(numberOfRanges, regionData);
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDevicePeripheryMac:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDevicePeripheryPhy:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDevicePeripheryAux:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeCsr:
                    // All periphery and CSR regions share the register-map layout.
                    return GetDeviceMapData(numberOfRanges, regionData);
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeLmacErrorTable:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeUmacErrorTable:
                    return GetErrorTable(fwRegionType, regionData);
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeFwRspOrNotification:
                    return GetFwResponseOrNotificationData(regionData);
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypePciIOsfConfig:
                    return GetPciIOsfData(regionData);
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeSpecialDeviceMemory:
                    return GetRegionFromSpecialDeviceMemory(regionData);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The 16 bit struct version is widened to a 4 byte field in front of the remaining bytes
        /// so the error table and config parsers can read the same layout as ordinary regions,
        /// where the first dword comes before the length field.
        /// </summary>
        private IFwRegionData GetRegionFromSpecialDeviceMemory(byte[] regionData)
        {
            var index = 0;
            // The first two 16-bit fields are the special address type and a struct version,
            // together filling the first dword.
            var specialDeviceAddrType = (SpecialDeviceAddrTypes) BitConverter.ToUInt16(regionData, index);

            index = 2;

            var specialStructVersion = BitConverter.ToUInt16(regionData, index);

            index += 2;

            // The copy drops those two fields and prepends the version widened to 4 bytes, so for
            // bytes [type:2][ver:2][rest] the decoders see [ver:4][rest] and read the version at
            // offset 0 like an ordinary body.
            var valueInList = regionData.Skip(index).ToList();
            valueInList.InsertRange(0, BitConverter.GetBytes((int)specialStructVersion));

            var actualValueInArray = valueInList.ToArray();

            switch (specialDeviceAddrType)
            {
                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeUmacErrorTable:
                    // The UMAC error table is decoded as if it were a UMAC error table region, so
                    // the same version check applies.
                    return GetErrorTable(FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeUmacErrorTable, actualValueInArray);
                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeLmac1ErrorTable:
                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeLmac2ErrorTable:
                    // Both LMAC variants map to the single LMAC error table decoder.
                    return GetErrorTable(FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeLmacErrorTable, actualValueInArray);
                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeLmac1TxfConfig:
                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeLmac2TxfConfig:
                    return GetFwTxFifoConfigRegion(specialDeviceAddrType, actualValueInArray);
                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeDebuBuffConfig:
                    // The debug buffer config and default cases pass the original bytes, not the
                    // widened copy, and parse them as one memory range starting at offset 0.
                    return GetDeviceMemoryData<FwMemoryRegionData>(1, regionData);
                default:

                    return GetDeviceMemoryData<FwMemoryRegionData>(1, regionData);
            }
        }

        /// <summary>
        /// Expects the widened layout: version, config size, base address, one skipped dword, then
        /// size bytes of config parameters.
        /// </summary>
        private IFwTxFifoConfigRegion GetFwTxFifoConfigRegion(SpecialDeviceAddrTypes specialDeviceAddrType, byte[] regionData)
        {
            var index = 0;

            var specialStructVersion = BitConverter.ToInt32(regionData, index);
            index += 4;

            var txFiFoConfigInfoSize = BitConverter.ToInt32(regionData, index);

            index += 4;

            var txFifoConfigInfoBaseAddress = BitConverter.ToUInt32(regionData, index);

            index += 4;

            index += 4;

            // Take stops at the end of the array, so a size larger than the remaining bytes yields
            // fewer parameter bytes.
            var txFifoConfigParams = regionData.Skip(index).Take(txFiFoConfigInfoSize).ToArray();
            
            uint lmac;

            // The LMAC id is tied to the address type; any other type throws, although the caller
            // only passes the two TXF config types.
            switch (specialDeviceAddrType)
            {
                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeLmac1TxfConfig:
                    lmac = FifoDefs.Lmac1Id;
                    break;
                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeLmac2TxfConfig:
                    lmac = FifoDefs.Lmac2Id;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(specialDeviceAddrType), specialDeviceAddrType, null);
            }

            // Parameter decoding is done by TxFifoConfigInfoVer1 with the chosen LMAC id; only its
            // FifoConfigInfo is kept.
            var txFifoConfigInfo = new TxFifoConfigInfoVer1(txFifoConfigParams, lmac);

            return new FwTxFifoConfigRegion()
            {
                SpecialMemoryType = (ushort)specialDeviceAddrType,
                BaseAddress = txFifoConfigInfoBaseAddress,
                Size = (uint)txFiFoConfigInfoSize,
                TxFifoConfigParams = txFifoConfigInfo.FifoConfigInfo
            };
        }

        /// <summary>
        /// The first three dwords are header fields; the configuration data is everything from
        /// offset 12 to the end of the region.
        /// </summary>
        private IPciIOsfRegionData GetPciIOsfData(byte[] regionData)
        {
            var index = 0;

            var sizeOfPciIOsfData = BitConverter.ToInt32(regionData, index);

            index += 4;

            var sizeOfRegion = BitConverter.ToUInt32(regionData, index);

            index += 4;

            index += 4;

            return new PciIOsfRegionData
            {
                PciIOsfConfigData = new PciIOsfData
                {
                    Data = regionData.Skip(index)
                }
            };
        }

        /// <summary>
        /// Each range is a byte count, a base address, a padding dword and that many bytes of
        /// 32-bit register values.
        /// </summary>
        private IFwMapRegionData GetDeviceMapData(int numberOfRanges, byte[] regionData)
        {
            var entries = new List<MapDataEntry>();

            var mapRegionData = new FwMapRegionData()
            {
                MapData = entries
            };

            int range = 0;
            int localCovered = 0;

            for (; range < numberOfRanges; range++)
            {
                // numOfRegs is used as a byte count, not a register count; the inner loop steps
                // through it in 4-byte words.
                var numOfRegs = ReadLength(regionData, localCovered);

                localCovered += 4;

                var baseAddress = BitConverter.ToUInt32(regionData, localCovered);

                localCovered += 4;

                // skipping padding.
                localCovered += 4;

                // Take stops at the end of the array, so a truncated range yields fewer bytes and
                // the word read at the cut can throw.
                var actualData = regionData.Skip(localCovered).Take(numOfRegs).ToArray();

                localCovered += numOfRegs;

                // Each word's address is base plus its byte offset; with base 0x1000 and 8 bytes
                // the entries are at 0x1000 and 0x1004. A count that is not a multiple of 4 makes
                // the last ToUInt32 throw ArgumentException.
                for (int index = 0; index < numOfRegs; index += 4)
                {
                    var entry = new MapDataEntry()
                    {
                        Address = baseAddress + (uint)index,
                        Value = BitConverter.ToUInt32(actualData, index)
                    };

                    entries.Add(entry);
                }
            }

            return mapRegionData;
        }

        /// <summary>
        /// Reads sixteen dwords of build, hardware, RF and MAC version fields (64 bytes), then an
        /// 8-byte region mask, a length-prefixed build tag, an image count and that many type/name
        /// entries.
        /// </summary>
        private IEvdarenDumpSwInfo GetFwSwInfo(int startIndex, byte[] regionData)
        {
            var numberOfSecondsSinceEpoch = BitConverter.ToInt32(regionData, startIndex);

            startIndex += 4;

            var triggerReason = BitConverter.ToInt32(regionData, startIndex);

            startIndex += 4;

            var externalFileStatus = (ExternalEvdarenFileStatus)BitConverter.ToInt32(regionData, startIndex);

            startIndex += 4;

            var uCodeBuildType = BitConverter.ToInt32(regionData, startIndex);

            startIndex += 4;

            var uCodeBuildSubType = BitConverter.ToInt32(regionData, startIndex);

            startIndex += 4;

            var hwStep = BitConverter.ToInt32(regionData, startIndex);

            startIndex += 4;

            var hwType = BitConverter.ToInt32(regionData, startIndex);

            startIndex += 4;

            var rfIdflavor = BitConverter.ToInt32(regionData, startIndex);

            startIndex += 4;

            var rfIDDash = BitConverter.ToInt32(regionData, startIndex);

            startIndex += 4;

            var rfIDStep = BitConverter.ToInt32(regionData, startIndex);

            startIndex += 4;

            var rfIDType = BitConverter.ToInt32(regionData, startIndex);

            startIndex += 4;

            var lowerMacMajorVersion = BitConverter.ToInt32(regionData, startIndex);

            startIndex += 4;

            var lowerMacMinorVersion = BitConverter.ToInt32(regionData, startIndex);

            startIndex += 4;

            var upperMacMajorVersion = BitConverter.ToInt32(regionData, startIndex);

            startIndex += 4;

            var upperMacMinorversion = BitConverter.ToInt32(regionData, startIndex);

            startIndex += 4;

            var debugBuf = (DebugBufferLocation)BitConverter.ToInt32(regionData, startIndex);
            startIndex += 4;

            //Getting Active regions
            var activeRegionsMask = BitConverter.ToInt64(regionData, startIndex);
            startIndex += 8;

            var expectedRegionIDs = new List<byte>();

            // Each set bit in the 64-bit mask adds its bit position as an expected region id; a
            // mask of 0x5 yields ids 0 and 2. The shift back to bit 0 is done as ulong so bit 63
            // still compares equal to 1.
            for (int index = 0; index < 64; index++)
            {
                var val = (1L << index) & activeRegionsMask;

                if (((ulong)val >> index) == 1)
                {
                    expectedRegionIDs.Add((byte)index);
                }
            }
            // The build tag is the only length-prefixed string before the image list; its length
            // also advances the offset to the image count.
            var swInfoLength = ReadLength(regionData, startIndex);
            startIndex += 4;

            var swInfoData = regionData.Skip(startIndex).Take(swInfoLength).ToArray();

            // Trim removes NUL padding at both ends of the tag.
            var buildTag = Encoding.ASCII.GetString(swInfoData).Trim('\0');
            startIndex += swInfoLength;

            // The image count is read without the negative check; a negative value simply makes
            // the image loop run zero times.
            var imageInfoLength = BitConverter.ToInt32(regionData, startIndex);
            startIndex += 4;

            // The PHY jacket and CDB flags are taken from hwType before it is masked, since
            // masking overwrites those bits.
            var phyJacket = (hwType & EvdarenDefs.PhyJacketBitMask) >> EvdarenDefs.PhyJacketBitPosition == 1;
            var phyCdb = (hwType & EvdarenDefs.PhyCdbBitMask) >> EvdarenDefs.PhyCdbBitPosition == 1;
            hwType &= EvdarenDefs.HwTypeBitMask;

            var evdarenInfo = new EvdarenDumpSwInfo()
            {
                FwImageName = $"0x{hwType:X}-0x{rfIDType:X}",
                BuildTag = buildTag,
                uCodeBuildType = (byte)uCodeBuildType,
                uCodeBuildSubType = (byte)uCodeBuildSubType,
                HwStep = hwStep,
                HwType = hwType,
                RfIdflavor = rfIdflavor,
                RfIdDash = rfIDDash,
                RfIdStep = rfIDStep,
                RfIdType = rfIDType,
                LowerMacMajorVersion = lowerMacMajorVersion,
                LowerMacMinorVersion = lowerMacMinorVersion,
                UpperMacMajorVersion = upperMacMajorVersion,
                UpperMacMinorVersion = upperMacMinorversion,
                TriggerTimePoint = numberOfSecondsSinceEpoch,
                TriggerReason = triggerReason,
                ExpectedRegionIDs = expectedRegionIDs.ToArray(),
                ExternalEvdarenFile = externalFileStatus.ToString(),
                DebugMonitorMode = debugBuf,
                PhyCdb = phyCdb,
                PhyJacket = phyJacket
            };

            // Each image entry is a 4-byte image type, a 4-byte name length and the NUL-padded
            // name, appended in file order.
            for (int counter = 0; counter < imageInfoLength; counter++)
            {
                var imageType = (FwTlvDebugImageType)BitConverter.ToInt32(regionData, startIndex);
                startIndex += 4;

                var imageNameLength = ReadLength(regionData, startIndex);
                startIndex += 4;

                var imageNameByteArray = regionData.Skip(startIndex).Take(imageNameLength).ToArray();

                var imageName = Encoding.ASCII.GetString(imageNameByteArray).Trim('\0');

                startIndex += imageNameLength;

                var tuple = Tuple.Create(imageType, imageName);

                // ImageTypesToImageNamesMap is expected to exist on a new EvdarenDumpSwInfo; this
                // method never creates it.
                evdarenInfo.ImageTypesToImageNamesMap.Add(tuple);
            }

            return evdarenInfo;
        }

        /// <summary>
        /// Layout is a data length dword, one byte group id, one byte command id, six padding
        /// bytes, then the payload from offset 12.
        /// </summary>
        private IFwNotificationRegionData GetFwResponseOrNotificationData(byte[] regionData)
        {
            var regionDataIndex = 0;
            var lengthOfData = BitConverter.ToInt32(regionData, regionDataIndex);

            regionDataIndex += 4;

            var groupId = regionData[regionDataIndex];

            regionDataIndex++;

            var cmdId = regionData[regionDataIndex];

            regionDataIndex++;

            // skipping padding.
            regionDataIndex += 6;

            // The payload is a deferred Skip/Take over the array, limited to the declared length
            // or the array end.
            var actualData = regionData.Skip(regionDataIndex).Take(lengthOfData);

            return new FwNotificationRegionData()
            {
                GroupId = groupId,
                CmdId = cmdId,
                NotificationData = actualData
            };
        }

        /// <summary>
        /// Layout is table version, table length, base address, one skipped dword, then the table
        /// bytes.
        /// </summary>
        private IFwRegionData GetErrorTable(FwEvdarenDbgRegionTypes fwRegionType, byte[] regionData)
        {
            var index = 0;
            var errorTableVersion = BitConverter.ToInt32(regionData, index);

            index += 4;

            var lengthFieldRelatedToErrorTable = BitConverter.ToInt32(regionData, index);

            index += 4;

            var baseAddress = BitConverter.ToUInt32(regionData, index);

            index += 4;

            index += 4;

            var validatedRegionData = regionData.Skip(index).Take(lengthFieldRelatedToErrorTable).ToArray();

            IFwRegionData fwRegionData = null;

            // A new provider is created on every call; it decodes the bytes into the table type
            // chosen below.
            var provider = FwErrorTableProvider.CreateNew();

            switch (fwRegionType)
            {
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeLmacErrorTable:

                    // Only LMAC version 4 is decoded; any other version leaves the result null.
                    if (errorTableVersion == 4)
                    {
                        fwRegionData = provider.GetErrorTable<LmacErrorTableVersion4>(baseAddress, validatedRegionData);
                    }
                    break;
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeUmacErrorTable:

                    // Only UMAC version 2 is decoded; any other version leaves the result null.
                    if (errorTableVersion == 2)
                    {
                        fwRegionData = provider.GetErrorTable<UmacErrorTableVersion2>(baseAddress, validatedRegionData);
                    }
                    break;
            }

            return fwRegionData;
        }

        /// <summary>
        /// Each range is a byte length, a start address, a padding dword and the payload, which
        /// becomes one MemoryDataEntry of 32-bit words. The generic type only picks the result
        /// class, created through its parameterless constructor.
        /// </summary>
        private IFwMemoryRegionData GetDeviceMemoryData<TFwMemoryDataType>(int numberOfRanges, byte[] regionData, ITxFiFoFromSpecialRegionContainer container = null)
            where TFwMemoryDataType : FwMemoryRegionData
        {
            var memoryDataEntries = new List<MemoryDataEntry>();

            var memoryRegionData = Activator.CreateInstance<TFwMemoryDataType>();
            memoryRegionData.MemoryData = memoryDataEntries;

            int range = 0;
            int localCovered = 0;

            for (; range < numberOfRanges; range++)
            {
                var lengthOfData = ReadLength(regionData, localCovered);

                localCovered += 4;

                var address = BitConverter.ToUInt32(regionData, localCovered);

                localCovered += 4;

                //Padding
                localCovered += 4;

                // Take stops at the array end, so a truncated range yields fewer bytes than its
                // length.
                var data = regionData.Skip(localCovered).Take(lengthOfData).ToArray();

                localCovered += lengthOfData;

                var dataToBeAddedToMemory = new List<uint>();

                // The entry holds the word list before it is filled; words added below appear in
                // the entry because it is the same list.
                MemoryDataEntry entry = new MemoryDataEntry()
                {
                    Address = address,
                    Data = dataToBeAddedToMemory,

                };

                //32  bit
                for (int i = 0; i < data.Length; i += 4)
                {
                    dataToBeAddedToMemory.Add(BitConverter.ToUInt32(data, i));
                }

                memoryDataEntries.Add(entry);
            }

            // Only DeviceMemory regions pass a container, so virtual memory and special memory
            // ranges never reach it.
            if (container != null)
            {
                container.AddFifoMemoryData(memoryRegionData);
            }

            return memoryRegionData;
        }

        /// <summary>
        /// Each range is total length, FIFO index, register count, register address/value pairs,
        /// then the FIFO contents filling the rest of the total length.
        /// </summary>
        private IFwFifoRegionData GetFifoData<TFiFoType>(int numberOfRanges, byte[] regionData) where TFiFoType : FwFiFoRegionData
        {
            var fifoRegionData = Activator.CreateInstance<TFiFoType>();

            var fifoDataEntries = new List<FiFoDataEntry>();
            fifoRegionData.FiFoDataEntries = fifoDataEntries;

            int range = 0;
            int localCovered = 0;

            for (; range < numberOfRanges; range++)
            {
                var lengthOfEntireFiFoData = ReadLength(regionData, localCovered);

                localCovered += 4;

                var fifoIndex = BitConverter.ToUInt32(regionData, localCovered);

                localCovered += 4;

                List<FifoRegisterDataEntry> fifoPointer = new List<FifoRegisterDataEntry>();

                FiFoDataEntry fifoDataEntry = new FiFoDataEntry()
                {
                    FifoIndex = fifoIndex,
                    Registers = fifoPointer
                };

                // The entry is added before its contents are parsed; FifoData and register pairs
                // are attached to it later in the same pass.
                fifoDataEntries.Add(fifoDataEntry);

                var lengthOfRegisters = ReadLength(regionData, localCovered);

                // Capping the register count at a total length of 1/8 keeps the pointer block
                // inside the range, so the remaining FIFO data length cannot go negative.
                if (lengthOfRegisters > lengthOfEntireFiFoData / 8)
                {
                    throw new InvalidDataException("Register count " + lengthOfRegisters + " at offset " + localCovered + " exceeds the fifo data length");
                }

                localCovered += 4;

                var sizeOfFiFoPointer = lengthOfRegisters * 8; // 8 because address is Uint32 and value is Uint32

                // For a total of 272 bytes and 2 registers the pointer block is 16 bytes and the
                // FIFO contents are 256 bytes.
                var lengthOfFiFoData = lengthOfEntireFiFoData - sizeOfFiFoPointer;

                //The fifo Data ,FIFO pointer are basically addr values. 

                var fifoPointerDataArray = regionData.Skip(localCovered).Take(sizeOfFiFoPointer).ToArray();

                // The offset advances by the declared sizes even if the array is shorter, keeping
                // later ranges aligned to the declared layout.
                localCovered += sizeOfFiFoPointer;

                var fiFoData = regionData.Skip(localCovered).Take(lengthOfFiFoData);

                localCovered += lengthOfFiFoData;

                // FifoData is a deferred Skip/Take, so the bytes are read only when enumerated.
                fifoDataEntry.FifoData = fiFoData;

                int registerIndex = 0;
                int pointerOffset = 0;
                //Parsing fifo pointers.
                for (; registerIndex < lengthOfRegisters; registerIndex++)
                {
                    // Each register takes 8 bytes: address first, then value.
                    var fifoPointerAddress = BitConverter.ToUInt32(fifoPointerDataArray, pointerOffset);

                    pointerOffset += 4;

                    var fifoPointerValue = BitConverter.ToUInt32(fifoPointerDataArray, pointerOffset);

                    pointerOffset += 4;

                    fifoPointer.Add(new FifoRegisterDataEntry()
                    {
                        Address = fifoPointerAddress,
                        Value = fifoPointerValue
                    });
                }
            }

            return fifoRegionData;
        }

        /// <summary>
        /// Header is bytes-from-start-address, starting address and data-collection index, followed
        /// by ranges of length, address, padding and payload. All payloads are concatenated into
        /// one byte list.
        /// </summary>
        private IDbgmFwRegionData GetDebugMonitorData(int numberOfRanges, byte[] regionData, bool isDramDump)
        {
            int index = 0;
            int address = 0;
            int numOfBytesCovered = 0;

            var numberOfBytesFromStartAddress = BitConverter.ToInt32(regionData, index);
            index += 4;

            var startingAddress = BitConverter.ToInt32(regionData, index);
            index += 4;

            var dataCollectionIndex = BitConverter.ToInt32(regionData, index);
            index += 4;

            var actualDataCapture = new List<byte>();

            for (int i = 0; i < numberOfRanges; i++)
            {
                var lengthOfData = ReadLength(regionData, index);
                index += 4;

                // For DRAM dumps the per-range address is not read and stays 0; otherwise the last
                // range's address is kept.
                if (!isDramDump)
                {
                    address = BitConverter.ToInt32(regionData, index);
                }

                // Skips the address dword and a padding dword together, so the offset is the same
                // for DRAM and internal buffers.
                index += 8;//padding

                // Only ranges before the collection index add to the covered count, giving the
                // offset of the collection point within the captured data.
                if (i < dataCollectionIndex)
                {
                    numOfBytesCovered += lengthOfData;
                }

                actualDataCapture.AddRange(regionData.Skip(index).Take(lengthOfData));

                index += lengthOfData;
            }

            // For ranges of 0x100 bytes each, collection index 2 and 0x20 bytes from the start
            // address, the covered count is 0x100 + 0x100 + 0x20 = 0x220.
            numOfBytesCovered += numberOfBytesFromStartAddress;


            return new DbgmFwRegionData
            {
                HeaderData = new DbgmHeaderData(numOfBytesCovered, address, startingAddress, actualDataCapture.Count),
                DbgmDataBytes = actualDataCapture
            };
        }
    }
}
