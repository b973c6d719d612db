/*
 * Turns one dump region's parsed data into plain-text listings and writes each listing to disk as
 * a .lst file. FormatEvdarenDataToTextFile picks a Save* method by the runtime type of the region
 * data. Each Save* method returns pairs of file name (taken from the region header) and
 * StringBuilder, and each listing starts with the header's text form. The target directory is then
 * created under a lock shared by all instances, and every pair is written. Firmware debug listings
 * also embed the software info supplied to the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Types.Extensions.String;
using Evdaren.Data.Defs;
using Evdaren.Data.Dbg;
using Evdaren.Data.ErrorTable;
using Evdaren.Data.Fifo;
using Evdaren.Data.Formatter.Context;
using Evdaren.Data.Map;
using Evdaren.Data.Memory;
using Evdaren.Data.Notification;
using Evdaren.Data.Pci;
using Evdaren.Data.Pci.Data;
using Evdaren.Data.Pci.Extensions;
using Evdaren.Data.Region;
using Evdaren.Data.Region.Extensions;
using Evdaren.Data.Software;

namespace Evdaren.Data.Formatter.File.Text
{
    internal class EvdarenDataToTextFileFormatter : IEvdarenDataToTextFileFormatter
    {
        /// <summary>
        /// Static, so one lock is shared by every formatter instance and only one thread at a time
        /// runs the exists-check and create for an output directory.
        /// </summary>
        private static readonly object DirSyncObj = new object();
        /// <summary>
        /// Used only by SaveFwDbgData to put the software info into each debug listing. A null
        /// value just leaves that section out.
        /// </summary>
        private readonly IEvdarenDumpSwInfo m_DumpSwInfo;

        internal EvdarenDataToTextFileFormatter(IEvdarenDumpSwInfo dumpSwInfo)
        {
            m_DumpSwInfo = dumpSwInfo;
        }

        /// <summary>
        /// Returns true once every listing for the region has been written. It returns false,
        /// without touching the disk, when the data type has no matching case or the chosen Save*
        /// method produced no pairs.
        /// </summary>
        public bool FormatEvdarenDataToTextFile(EvdarenFileFormatterContext fileFormatterContext)
        {
            var filesToWrite = Enumerable.Empty<Tuple<string, StringBuilder>>();
            var data = fileFormatterContext.DumpData.Data;
            var header = fileFormatterContext.DumpData.RegionHeader;
            // Type patterns are tried top to bottom and the first match wins. If an object matches
            // more than one case, moving a case changes which listing it gets, so keep the order
            // as is.
            switch (data)
            {
                case IFwErrorTableRegionData fwErrorTable:
                    filesToWrite = SaveFwErrorTableData(fwErrorTable, header);
                    break;

                case IDbgmFwRegionData fwDbgData:
                    filesToWrite = SaveFwDbgData(fwDbgData, header);
                    break;

                case IEvdarenDumpSwInfo swInfo:
                    filesToWrite = SaveSwInfoData(swInfo, header);
                    break;

                case IFwVirtualMemoryRegionData fwVirtualMemoryRegionData:
                    filesToWrite = SaveFwVirtualMemoryData(fwVirtualMemoryRegionData, header);
                    break;

                case IFwMemoryRegionData fwMemoryRegionData:
                    filesToWrite = SaveFwMemoryData(fwMemoryRegionData, header);
                    break;

                case IFwMapRegionData mapRegionData:
                    filesToWrite = SaveFwMapData(mapRegionData, header);
                    break;

                case IFwNotificationRegionData notificationRegionData:
                    filesToWrite = SaveFwNotificationData(notificationRegionData, header);
                    break;

                case IPciIOsfRegionData pciIOsfRegionData:
                    filesToWrite = SaveFwPciIOsfData(pciIOsfRegionData, header);
                    break;

                case IFwRxFifoRegionData rxFifoData:
                    filesToWrite = SaveFwRxFifoData(rxFifoData, header);
                    break;

                case IFwTxFifoRegionData txFifoData:
                    filesToWrite = SaveFwTxFifoData(txFifoData, header);
                    break;

                case IFwTxFifoConfigRegion txFifoConfigData:
                    filesToWrite = SaveFwTxFifoConfigData(txFifoConfigData, header);
                    break;

            }

            // Unmatched data leaves filesToWrite as the initial empty sequence, so this also
            // covers unknown region types.
            if (!filesToWrite.Any())
            {
                return false;
            }

            var directoryDir = fileFormatterContext.DirectoryPath.AlignPathToLongPath();
            // Several regions can target the same directory. The lock keeps the exists-check and
            // the create together for one thread at a time.
            lock (DirSyncObj)
            {
                if (!Directory.Exists(directoryDir))
                {
                    Directory.CreateDirectory(directoryDir);
                }
            }

            // Each pair becomes "<name>.lst" in the directory, and WriteAllText replaces any
            // existing file. If two pairs carry the same name, the one written later wins. Only
            // the Rx and Tx FIFO methods return more than one pair.
            filesToWrite.ToList().ForEach(tuple =>
                System.IO.File.WriteAllText(
                    Path.Combine(directoryDir, $"{tuple.Item1}.lst").AlignFilePathToLongPath(),
                    tuple.Item2.ToString()));

            return true;
        }

        /// <summary>
        /// Writes the region's memory type, base address and size, then one blank-line-separated
        /// block per configured FIFO, all in a single listing named after the region.
        /// </summary>
        private IEnumerable<Tuple<string, StringBuilder>> SaveFwTxFifoConfigData(IFwTxFifoConfigRegion txFifoConfigRegion,
            EvdarenRegionHeader fwRegionHeader)
        {
            var builder = new StringBuilder();
            builder.AppendLine(fwRegionHeader.ToStringEvdarenFormat());
            builder.AppendLine($"{nameof(txFifoConfigRegion.SpecialMemoryType)}={txFifoConfigRegion.SpecialMemoryType}");
            builder.AppendLine($"{nameof(txFifoConfigRegion.BaseAddress)}=0x{txFifoConfigRegion.BaseAddress:X8}");
            builder.AppendLine($"{nameof(txFifoConfigRegion.Size)}=0x{txFifoConfigRegion.Size:X4}");

            // The counter numbers FIFOs in enumeration order, so the second FIFO's lines read
            // "baseAddr[1]=0x...", "Size[1]=0x..." and so on.
            var counter = 0;
            foreach (var fifo in txFifoConfigRegion.TxFifoConfigParams)
            {
                builder.AppendLine();
                builder.AppendLine($"baseAddr[{counter}]=0x{fifo.FifoParams.BaseAddress:X8}");
                builder.AppendLine($"Size[{counter}]=0x{fifo.FifoParams.Size:X8}");
                builder.AppendLine($"wrPtr[{counter}]=0x{fifo.FifoRegisterDataEntry.WrPtr:X8}");
                builder.AppendLine($"hbusWrPtr[{counter}]=0x{fifo.FifoRegisterDataEntry.HBusWrPtr:X8}");
                builder.AppendLine($"rdPtr[{counter}]=0x{fifo.FifoRegisterDataEntry.RdPtr:X8}");
                builder.AppendLine($"fencePtr[{counter}]=0x{fifo.FifoRegisterDataEntry.FencePtr:X8}");
                counter++;
            }

            return new Tuple<string, StringBuilder>[] {
                Tuple.Create(fwRegionHeader.HeaderDescriptor.RegionName, builder)
            };
        }

        /// <summary>
        /// Produces one listing per Rx FIFO entry. Each listing is filled by SaveFifoData after its
        /// pair has already been added to the list.
        /// </summary>
        private IEnumerable<Tuple<string, StringBuilder>> SaveFwRxFifoData(IFwRxFifoRegionData rxFifoRegion,
            EvdarenRegionHeader regionHeader)
        {
            var filesToWrite = new List<Tuple<string, StringBuilder>>();
            foreach (var fifoDataEntry in rxFifoRegion.FiFoDataEntries)
            {
                var builder = new StringBuilder();
                // Every Rx FIFO entry gets the region name with its FIFO index added, e.g.
                // "RxFifo_2", and the FIFO's own name is written inside the listing.
                filesToWrite.Add(Tuple.Create($"{regionHeader.HeaderDescriptor.RegionName}_{fifoDataEntry.FifoIndex}", builder));
                // A FIFO index missing from RxFifoNames gets FifoDefs.NoFifoNameFound as its name
                // line instead of failing.
                var fifoName = FifoDefs.RxFifoNames.ContainsKey(fifoDataEntry.FifoIndex)
                    ? FifoDefs.RxFifoNames[fifoDataEntry.FifoIndex]
                    : FifoDefs.NoFifoNameFound;
                SaveFifoData(regionHeader, builder, fifoName, fifoDataEntry);
            }

            return filesToWrite;
        }

        /// <summary>
        /// Produces one listing per Tx FIFO entry. The file name comes from the region name, and
        /// the name line inside the listing is "TxFifo=&lt;index&gt;".
        /// </summary>
        private IEnumerable<Tuple<string, StringBuilder>> SaveFwTxFifoData(IFwTxFifoRegionData txFifoRegion,
            EvdarenRegionHeader regionHeader)
        {
            var filesToWrite = new List<Tuple<string, StringBuilder>>();

            foreach (var fifoDataEntry in txFifoRegion.FiFoDataEntries)
            {
                var builder = new StringBuilder();
                // A "$" in the region name is a slot for the index, and Replace fills every "$".
                // Otherwise "_<index>" is appended. With index 3, "Tx$" becomes "Tx3" and "TxFifo"
                // becomes "TxFifo_3".
                var regionName = regionHeader.HeaderDescriptor.RegionName.Contains("$")
                    ? regionHeader.HeaderDescriptor.RegionName.Replace("$", fifoDataEntry.FifoIndex.ToString())
                    : $"{regionHeader.HeaderDescriptor.RegionName}_{fifoDataEntry.FifoIndex}";

                filesToWrite.Add(Tuple.Create(regionName, builder));

                SaveFifoData(regionHeader, builder, $"TxFifo={fifoDataEntry.FifoIndex}", fifoDataEntry);
            }

            return filesToWrite;
        }

        /// <summary>
        /// Writes the common FIFO layout into the builder it is given: header, name line, byte
        /// size, a register section, then the FIFO bytes as 32-bit words.
        /// </summary>
        private void SaveFifoData(EvdarenRegionHeader header, StringBuilder builder, string fifoName,
            FiFoDataEntry entry)
        {
            builder.AppendLine(header.ToStringEvdarenFormat());
            builder.AppendLine(fifoName ?? "");
            // Size is the element count of FifoData, i.e. bytes. For example, 64 bytes give
            // "Size=0x0040". A null FifoData interpolates as empty and prints "Size=0x".
            builder.AppendLine($"Size=0x{entry.FifoData?.Count():X4}");
            builder.AppendLine();
            if (entry.Registers.Any())
            {
                builder.AppendLine("Registers:");
                foreach (var fifoRegisterDataEntry in entry.Registers)
                {
                    // A register is named by address first and by FIFO name second. A register
                    // found in neither map is skipped without any line.
                    if (FifoDefs.FifoRegisterAddressesToNamesMap.ContainsKey(fifoRegisterDataEntry.Address))
                    {
                        builder.AppendLine(
                            $"{FifoDefs.FifoRegisterAddressesToNamesMap[fifoRegisterDataEntry.Address]}=0x{fifoRegisterDataEntry.Value:X8}");
                    }
                    else if (FifoDefs.FifoRegisterNamesMap.ContainsKey(fifoRegisterDataEntry.FifoName))
                    {
                        builder.AppendLine(
                            $"{FifoDefs.FifoRegisterNamesMap[fifoRegisterDataEntry.FifoName]}=0x{fifoRegisterDataEntry.Value:X8}");
                    }
                }
            }
            else
            {
                builder.AppendLine("No Registers Were Reported");
            }

            builder.AppendLine();
            builder.AppendLine("Data:");
            // When FifoData is null, data is null and the lifted comparison cnt < null is false,
            // so the loop does not run. Each step reads four bytes with BitConverter, so the byte
            // count must be a multiple of four.
            var data = entry.FifoData?.ToArray();
            for (var cnt = 0; cnt < data?.Length; cnt += 4)
            {
                builder.AppendLine($"0x{BitConverter.ToUInt32(data, cnt):X8}");
            }
        }

        /// <summary>
        /// Builds one debug listing: the header, then the software info, then the debug header text
        /// with the word count, then every debug word in hex.
        /// </summary>
        private IEnumerable<Tuple<string, StringBuilder>> SaveFwDbgData(IDbgmFwRegionData dbgmFwRegionData,
            EvdarenRegionHeader header)
        {
            var builder = new StringBuilder();
            var dataList = dbgmFwRegionData.DbgmData.ToList();

            builder.AppendLine(header.ToStringEvdarenFormat());
            // The software info is formatted with the same header as this region, and only the
            // text of its single listing is kept.
            var swInfoReports = SaveSwInfoData(m_DumpSwInfo, header);
            if (swInfoReports.Any())
            {
                builder.AppendLine(swInfoReports.First().Item2.ToString());
            }

            builder.AppendLine();
            // DbgmData holds 32-bit words, so the byte size is count times four; 256 words give
            // "Size=0x00000400". The size text is appended straight after the header text with no
            // separator added here.
            builder.AppendLine(dbgmFwRegionData.HeaderData.ToStringEvdarenFormat() + $"Size=0x{dataList.Count * 4:X8}");
            builder.AppendLine();
            builder.AppendLine();
            dataList.ForEach(d => builder.AppendLine($"0x{d:X8}"));

            return new Tuple<string, StringBuilder>[]
            {
                Tuple.Create(header.HeaderDescriptor.RegionName, builder)
            };
        }

        /// <summary>
        /// Returns an empty sequence for null info, which callers treat as "nothing to write".
        /// Otherwise it builds one listing from the info's attributed properties followed by its
        /// ToString text.
        /// </summary>
        private IEnumerable<Tuple<string, StringBuilder>> SaveSwInfoData(IEvdarenDumpSwInfo swInfo,
            EvdarenRegionHeader header)
        {
            if (swInfo == null)
            {
                return Enumerable.Empty<Tuple<string, StringBuilder>>();
            }

            var builder = new StringBuilder();
            // NonPublic is included so attributed private or internal properties are listed too.
            // GetProperties does not guarantee any order, so line order in the output is not
            // fixed.
            var propertyInfos =
                swInfo.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic)
                    .ToList();

            foreach (var propertyInfo in propertyInfos)
            {
                var value = propertyInfo.GetValue(swInfo);
                // Null-valued properties are dropped before formatting, so they print nothing even
                // when they carry a format attribute.
                if (value == null)
                {
                    continue;
                }

                // The ID list is rendered as a bracketed, comma-separated string: IDs 1, 2, 3
                // build "[1,2,3," and the trailing comma is replaced to give "[1,2,3]".
                if (propertyInfo.Name == "ExpectedRegionIDs")
                {
                    var expectedRegionIDasString = swInfo.ExpectedRegionIDs.Aggregate("[", (current, id) => current + $"{id},");
                    value = expectedRegionIDasString.Remove(expectedRegionIDasString.Length - 1, 1) + "]";
                }

                // Only properties with a FormatAttribute are printed. Its format string receives
                // the property name as {0}, the prefix as {1}, the value as {2} and a newline as
                // {3}.
                var formatter = propertyInfo.GetCustomAttribute<Software.Attributes.FormatAttribute>();
                if (formatter != null)
                {
                    builder.AppendFormat(formatter.Format, propertyInfo.Name, formatter.Prefix, value, Environment.NewLine);
                }
            }

            builder.AppendLine(swInfo.ToString());

            return new Tuple<string, StringBuilder>[]
            {
                Tuple.Create(header.HeaderDescriptor.RegionName, builder)
            };
        }

        /// <summary>
        /// Reflects over the error table object and prints each property as hex, after the header,
        /// base address and byte size of the underlying memory data.
        /// </summary>
        private IEnumerable<Tuple<string, StringBuilder>> SaveFwErrorTableData(
            IFwErrorTableRegionData fwErrorTableRegionData, EvdarenRegionHeader header)
        {
            var builder = new StringBuilder();
            var propertyInfos =
                fwErrorTableRegionData.ErrorTable.GetType()
                    .GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).ToList();

            builder.AppendLine(header.ToStringEvdarenFormat());

            builder.AppendLine($"BaseAddress=0x{fwErrorTableRegionData.MemoryData.Address:X8}");
            // MemoryData.Data counts 32-bit words, so the byte size is count times four.
            builder.AppendLine($"Size=0x{fwErrorTableRegionData.MemoryData.Data.Count() * 4:X8}");
            builder.AppendLine();
            foreach (var propertyInfo in propertyInfos)
            {
                // Array properties are expanded per element as "Name[i]=0x..."; every other
                // property prints as one "Name=0x..." line.
                if (propertyInfo.PropertyType.IsArray)
                {
                    var arr = propertyInfo.GetValue(fwErrorTableRegionData.ErrorTable) as Array;
                    for (var i = 0; i < arr.Length; i++)
                    {
                        builder.AppendLine($"{propertyInfo.Name}[{i}]=0x{arr.GetValue(i):X8}");
                    }

                    continue;
                }
                builder.AppendLine($"{propertyInfo.Name}=0x{propertyInfo.GetValue(fwErrorTableRegionData.ErrorTable):X8}");
            }

            return new Tuple<string, StringBuilder>[] { Tuple.Create(header.HeaderDescriptor.RegionName, builder) };
        }

        /// <summary>
        /// Prints each map entry as an "address=value" line, both as eight hex digits, after a size
        /// line that counts four bytes per entry.
        /// </summary>
        private IEnumerable<Tuple<string, StringBuilder>> SaveFwMapData(IFwMapRegionData mapRegionData,
            EvdarenRegionHeader header)
        {
            var builder = new StringBuilder();
            var dataList = mapRegionData.MapData.ToList();

            builder.AppendLine(header.ToStringEvdarenFormat() ?? "");
            builder.AppendLine($"Size=0x{dataList.Count * 4:X8}");
            builder.AppendLine();
            dataList.ForEach(d => builder.AppendLine($"0x{d.Address:X8}=0x{d.Value:X8}"));

            return new Tuple<string, StringBuilder>[]
            {
                Tuple.Create(header.HeaderDescriptor.RegionName, builder)
            };
        }

        /// <summary>
        /// Lists every word of every memory chunk with its address. The size line sums four bytes
        /// per word across all chunks, with gaps between chunks not counted.
        /// </summary>
        private IEnumerable<Tuple<string, StringBuilder>> SaveFwMemoryData(IFwMemoryRegionData fwMemoryRegionData,
            EvdarenRegionHeader header)
        {
            var builder = new StringBuilder();

            builder.AppendLine(header.ToStringEvdarenFormat());
            var allDataSize = fwMemoryRegionData.MemoryData.Sum(data => data.Data.Count() * 4);
            builder.AppendLine($"Size=0x{allDataSize:X8}");
            builder.AppendLine();

            // The running address only moves forward. A chunk starting above it makes it jump to
            // the chunk's address. A chunk starting at or below it continues from the running
            // address.
            uint address = 0;
            fwMemoryRegionData.MemoryData.ToList().ForEach(memData =>
            {
                // For example, a chunk at 0x1000 with two words prints 0x1000 and 0x1004 and
                // leaves 0x1008. A next chunk at 0x1004 still starts at 0x1008, while one at
                // 0x2000 starts at 0x2000.
                if (memData.Address > address)
                {
                    address = memData.Address;
                }

                memData.Data.ToList().ForEach(data =>
                {
                    builder.AppendLine($"0x{address:X8}=0x{data:X8}");
                    address += 4;
                });
            });

            return new Tuple<string, StringBuilder>[]
            {
                Tuple.Create(header.HeaderDescriptor.RegionName, builder)
            };
        }

        /// <summary>
        /// Same layout as SaveFwMemoryData, but chunk addresses are ignored and every word is
        /// numbered by its byte offset from zero across all chunks in order.
        /// </summary>
        private IEnumerable<Tuple<string, StringBuilder>> SaveFwVirtualMemoryData(
            IFwVirtualMemoryRegionData fwMemoryRegionData, EvdarenRegionHeader header)
        {
            var builder = new StringBuilder();

            builder.AppendLine(header.ToStringEvdarenFormat());
            var allDataSize = fwMemoryRegionData.MemoryData.Sum(data => data.Data.Count() * 4);
            builder.AppendLine($"Size=0x{allDataSize:X8}");
            builder.AppendLine();

            // With chunks of three and two words, the lines run 0x00000000 through 0x00000010
            // without a gap.
            uint address = 0;
            fwMemoryRegionData.MemoryData.ToList().ForEach(memData =>
            {
                memData.Data.ToList().ForEach(data =>
                {
                    builder.AppendLine($"0x{address:X8}=0x{data:X8}");
                    address += 4;
                });
            });

            return new Tuple<string, StringBuilder>[]
            {
                Tuple.Create(header.HeaderDescriptor.RegionName, builder)
            };
        }

        /// <summary>
        /// Prints the group and command IDs in hex with no fixed width, then the payload as 32-bit
        /// words. The payload is zero-padded first so it splits into whole words.
        /// </summary>
        private IEnumerable<Tuple<string, StringBuilder>> SaveFwNotificationData(
            IFwNotificationRegionData notificationRegionData, EvdarenRegionHeader header)
        {
            var builder = new StringBuilder();
            var rawDataLength = notificationRegionData.NotificationData.ToArray().Length;
            var modulo = (rawDataLength % 4);
            // Padding brings the length up to the next multiple of four: 10 bytes give modulo 2,
            // padding 2 and 12 bytes, while 8 bytes give padding 0.
            var padding = modulo == 0 ? modulo : 4 - modulo;
            var notificationData = notificationRegionData.NotificationData.ToArray();

            Array.Resize(ref notificationData, rawDataLength + padding);
            // The bytes added by the resize are explicitly set to zero before being read as part
            // of the last word.
            for (var i = rawDataLength; i < notificationData.Length; i++)
            {
                notificationData[i] = 0;
            }

            builder.AppendLine(header.ToStringEvdarenFormat());
            builder.AppendLine();
            builder.AppendLine($"Group=0x{notificationRegionData.GroupId:X}");
            builder.AppendLine($"Id=0x{notificationRegionData.CmdId:X}");

            // Each four-byte group becomes one word via BitConverter, so a 12-byte payload prints
            // three lines.
            for (var i = 0; i < notificationData.Length; i += 4)
            {
                builder.AppendLine($"0x{BitConverter.ToUInt32(notificationData, i):X8}");
            }

            return new Tuple<string, StringBuilder>[]
            {
                Tuple.Create(header.HeaderDescriptor.RegionName, builder)
            };
        }

        /// <summary>
        /// Builds one PCI listing: the raw config bytes as offset=word lines, then the same config
        /// data dumped through the version 0, 1 and 2 property layouts in turn. All three versions
        /// are always printed.
        /// </summary>
        private IEnumerable<Tuple<string, StringBuilder>> SaveFwPciIOsfData(IPciIOsfRegionData pciIOsfRegionData,
            EvdarenRegionHeader header)
        {
            var builder = new StringBuilder();
            builder.AppendLine(header.ToStringEvdarenFormat());

            // Recursively prints a property of obj. Primitive values print as hex. Arrays print
            // per element, recursing into the public properties of non-primitive elements under
            // "Name[i].Child". Any other type recurses into its own public properties.
            void dumpProperty(PropertyInfo propertyInfo, string propertyName, object obj)
            {
                if (propertyInfo.PropertyType.IsPrimitive)
                {
                    builder.AppendLine($"{propertyName}: 0x{propertyInfo.GetValue(obj):X}");
                }
                else if (propertyInfo.PropertyType.IsArray)
                {
                    var array = propertyInfo.GetValue(obj) as Array;
                    for (var i = 0; i < array.Length; i++)
                    {
                        var arrayItem = array.GetValue(i);
                        if (arrayItem.GetType().IsPrimitive)
                        {
                            builder.AppendLine($"{propertyName}[{i}]: 0x{arrayItem:X}");
                        }
                        else
                        {
                            foreach (var pi in arrayItem.GetType().GetProperties())
                            {
                                dumpProperty(pi, $"{propertyName}[{i}].{pi.Name}", arrayItem);
                            }
                        }
                    }
                }
                else
                {
                    // Nested object properties are printed under their own name only, without the
                    // parent property's name in front.
                    var subObj = propertyInfo.GetValue(obj);
                    foreach (var pi in propertyInfo.PropertyType.GetProperties())
                    {
                        dumpProperty(pi, pi.Name, subObj);
                    }
                }
            }

            // Aggregate without a seed uses the first element as the seed, so the lambda runs, and
            // appends, one time fewer than underlineLength. "Pci Config Raw Data:" is 20
            // characters and gets 19 underscores.
            void buildUnderline(int underlineLength)
            {
                Enumerable.Range(0, underlineLength).Aggregate((seed, current) =>
                {
                    builder.Append("_");
                    return current;
                });
                builder.AppendLine();
            }

            // Gets the config data as TPciIOsfType through CastAs and dumps the public properties
            // found on that interface type. Reflection on an interface type returns only the
            // properties it declares itself.
            void dump<TPciIOsfType>() where TPciIOsfType : IPciIOsfDataStruct
            {
                var pciConfigOsfData = pciIOsfRegionData.PciIOsfConfigData.CastAs<TPciIOsfType>();
                foreach (var pi in typeof(TPciIOsfType).GetProperties())
                {
                    dumpProperty(pi, pi.Name, pciConfigOsfData);
                }
            }

            var txt = "Pci Config Raw Data:";
            builder.AppendLine(txt);
            buildUnderline(txt.Length);
            var bytesPciConfigData = pciIOsfRegionData.PciIOsfConfigData.Data.ToArray();
            // The loop counter is the byte offset, printed as the address beside each
            // little-or-big-endian word as BitConverter reads it on the running machine. The raw
            // data length must be a multiple of four.
            for (var cnt = 0; cnt < bytesPciConfigData.Length; cnt += 4)
            {
                builder.AppendLine($"0x{cnt:X8}=0x{BitConverter.ToUInt32(bytesPciConfigData, cnt):X8}");
            }

            builder.AppendLine();

            txt = "Pci Config Ver";
            // The version number is interpolated as a literal, giving "Pci Config Ver0:". Its 16
            // characters match txt.Length + 2, so the underline gets 15 underscores.
            builder.AppendLine($"{txt}{0}:");
            buildUnderline(txt.Length + 2);

            dump<Pci.Data.Ver0.IPciIOsfDataStructVer0>();
            builder.AppendLine();
            builder.AppendLine($"{txt}{1}:");
            buildUnderline(txt.Length + 2);

            dump<Pci.Data.Ver1.IPciIOsfDataStructVer1>();
            builder.AppendLine();
            builder.AppendLine($"{txt}{2}:");
            buildUnderline(txt.Length + 2);

            dump<Pci.Data.Ver2.IPciIOsfDataStructVer2>();

            return new Tuple<string, StringBuilder>[]
            {
                Tuple.Create(header.HeaderDescriptor.RegionName, builder)
            };
        }

    }
}
