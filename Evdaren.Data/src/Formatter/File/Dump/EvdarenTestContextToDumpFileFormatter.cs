/*
 * Turns a set of parsed dump region contexts into a single dump file for WiFi, MFUART or
 * Bluetooth. Each save method first passes every region to the wrapped data-to-dump formatter,
 * chosen by the runtime type of the region data. Only then does it ask that formatter to write, so
 * the formatter must hold the added regions until the save call. The output file goes inside the
 * base directory and is named after that directory's last path segment. If any transmit FIFO
 * configuration region is present, plain transmit FIFO regions are left out.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evdaren.Data.Fifo;
using Evdaren.Data.Formatter.Context;
using Evdaren.Data.Formatter.File.Dump.Data;
using Evdaren.Data.Map;
using Evdaren.Data.Memory;
using Evdaren.Data.Notification;
using Evdaren.Data.Pci;
using Evdaren.Data.Region;
using Evdaren.Data.Software;
using Evdaren.Data.Dbg;
using Evdaren.Data.ErrorTable;


namespace Evdaren.Data.Formatter.File.Dump
{
    internal class EvdarenTestContextToDumpFileFormatter
        : IEvdarenTestContextToDumpFileFormatter
    {
        /// <summary>
        /// Collects everything added by AppendDataToDumpFormatter and writes it in the Save methods
        /// that follow.
        /// </summary>
        private readonly IEvdarenDataToDumpFileFormatter m_DataToDumpFileFormatter;

        internal EvdarenTestContextToDumpFileFormatter
            (IEvdarenDataToDumpFileFormatter dataToDumpFileFormatter)
        {
            m_DataToDumpFileFormatter = dataToDumpFileFormatter;
        }

        public void SaveTextContextToDumpFileAsWifi(string baseDirectory,
            IEnumerable<EvdarenFileFormatterContext> fileFormatterContexts)
        {
            AppendDataToDumpFormatter(fileFormatterContexts);
            // For example, baseDirectory out/run1 gives out/run1/run1.dump. With a trailing
            // separator, GetFileName returns an empty string, and the file name becomes ".dump".
            m_DataToDumpFileFormatter.SaveWifiData(Path.Combine(baseDirectory, Path.GetFileName(baseDirectory) + ".dump"));
        }

        public void SaveTextContextToDumpFileAsMfuart(string baseDirectory,
            IEnumerable<EvdarenFileFormatterContext> fileFormatterContexts)
        {
            AppendDataToDumpFormatter(fileFormatterContexts);
            m_DataToDumpFileFormatter.SaveMfuartData(Path.Combine(baseDirectory, Path.GetFileName(baseDirectory) + ".dump"));
        }
        public void SaveTextContextToDumpFileAsBluetooth(string baseDirectory,
           IEnumerable<EvdarenFileFormatterContext> fileFormatterContexts)
        {
            AppendDataToDumpFormatter(fileFormatterContexts);
            m_DataToDumpFileFormatter.SaveBtData(Path.Combine(baseDirectory, Path.GetFileName(baseDirectory) + ".dump"));
        }


        /// <summary>
        /// DumpData must not be null on any context, because its members are read without a check.
        /// </summary>
        private void AppendDataToDumpFormatter(IEnumerable<EvdarenFileFormatterContext> fileFormatterContexts)
        {
            // The query is deferred and is not run here. It is evaluated by Any() below, once for
            // each transmit FIFO region met in the loop.
            var txFifoConfigContexts = fileFormatterContexts.Where(fileContext => fileContext.DumpData.Data is IFwTxFifoConfigRegion);

            foreach (var fileContext in fileFormatterContexts)
            {
                var regionHeader = fileContext.DumpData.RegionHeader;
                // Branches are checked in order, and only the first matching interface is used.
                // Data that matches none of them adds nothing.
                if (fileContext.DumpData.Data is IEvdarenDumpSwInfo swInfo)
                {
                    // Software info keeps only the header descriptor, not the whole region header.
                    m_DataToDumpFileFormatter.AddSwInfoData(new EvdarenDumpDescriptorData<IEvdarenDumpSwInfo>
                    {
                        HeaderDescriptor = regionHeader.HeaderDescriptor,
                        Data = swInfo
                    });
                }
                else if (fileContext.DumpData.Data is IFwMemoryRegionData dataRegion)
                {
                    m_DataToDumpFileFormatter.AddMemoryDataFromDumpData(new EvdarenDumpData<IFwMemoryRegionData>
                    {
                        RegionHeader = regionHeader,
                        Data = dataRegion
                    });
                }
                else if (fileContext.DumpData.Data is IFwMapRegionData dataToMap)
                {
                    m_DataToDumpFileFormatter.AddMapData(new EvdarenDumpData<IFwMapRegionData>
                    {
                        RegionHeader = regionHeader,
                        Data = dataToMap
                    });
                }
                else if (fileContext.DumpData.Data is IFwFifoRegionData fifoRegion)
                {
                    // When a configuration region exists, transmit FIFO contents are skipped.
                    // Other FIFO regions are still added.
                    if (fifoRegion is IFwTxFifoRegionData && txFifoConfigContexts.Any())
                        continue;
                    m_DataToDumpFileFormatter.AddFifoData(new EvdarenDumpData<IFwFifoRegionData>
                    {
                        RegionHeader = regionHeader,
                        Data = fifoRegion
                    });
                }
                else if (fileContext.DumpData.Data is IFwNotificationRegionData fwNotificationRegion)
                {
                    m_DataToDumpFileFormatter.AddFwNotificationData(new EvdarenDumpData<IFwNotificationRegionData>
                    {
                        RegionHeader = regionHeader,
                        Data = fwNotificationRegion
                    });
                }
                else if (fileContext.DumpData.Data is IPciIOsfRegionData pciIOsfRegionData)
                {
                    m_DataToDumpFileFormatter.AddPciIOsfConfigData(new EvdarenDumpData<IPciIOsfRegionData>
                    {
                        RegionHeader = regionHeader,
                        Data = pciIOsfRegionData
                    });
                }
                else if (fileContext.DumpData.Data is IDbgmFwRegionData dbgmRegionData)
                {
                    m_DataToDumpFileFormatter.AddDebugMonitorData(new EvdarenDumpData<IDbgmFwRegionData>
                    {
                        RegionHeader = regionHeader,
                        Data = dbgmRegionData
                    });
                }
                else if (fileContext.DumpData.Data is IFwErrorTableRegionData errorTableData)
                {
                    m_DataToDumpFileFormatter.AddErrorTableData(new EvdarenDumpData<IFwErrorTableRegionData>
                    {
                        RegionHeader = regionHeader,
                        Data = errorTableData
                    });
                }
                else if (fileContext.DumpData.Data is IFwTxFifoConfigRegion txFifoConfigRegion)
                {
                    m_DataToDumpFileFormatter.AddFifoConfigData(new EvdarenDumpData<IFwTxFifoConfigRegion>
                    {
                        RegionHeader = regionHeader,
                        Data = txFifoConfigRegion
                    });
                }
            }
        }
    }
}
