/*
 * Exposes a plugin service endpoint that converts each .etl file in a given folder into a .pcap
 * file beside it. OnServiceBind has to run before the endpoint, because it stores the context
 * whose logger every error path uses, and it also routes Etw.Core library logging into that
 * logger. For each file, the ETL collector gathers event buffers filtered by a fixed provider
 * GUID, the version parser factory picks a parser for those buffers, and the parser's bytes are
 * written to disk. A failure in one file is logged and skipped, so the call reports overall
 * success when at least one file converts.
 */
using System;
using System.IO;
using System.Linq;

using Etw.Core.Api.DataCollector.EtlFile;
using Etw.Core.Api.DataCollector.Factory;
using Etw.Core.Api.Log;
using Etw.Core.Api.WiFi.Pcap;

using Prinerel.Plugin.Net.Data.Generic;
using Prinerel.Plugin.Net.EtwCoreLogger;
using Prinerel.Plugin.Net.Sniffer.Data;

using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;

namespace Prinerel.Plugin.Net.Sniffer.Pcap
{
    [ServiceBinding(nameof(PcapService))]
    internal class PcapService : IWtfService, IDisposable
    {
        private readonly IPcapVersionParserFactory m_PcapVersionParserFactory;
        private readonly IEtlFileCollector m_EtlFileCollector;

        private IServiceContext m_ServiceContext;

        /// <summary>
        /// Default wiring builds the parser factory and ETL collector from the library factories;
        /// the second constructor accepts other implementations.
        /// </summary>
        internal PcapService() : this(PcapVersionParserFactory.CreateNew(), DataCollectorFactory.CreateNew().GetEtlFileCollector())
        {
        }

        internal PcapService(IPcapVersionParserFactory pcapVersionParserFactory, IEtlFileCollector etlFileCollector)
        {
            this.m_PcapVersionParserFactory = pcapVersionParserFactory;
            this.m_EtlFileCollector = etlFileCollector;
        }

        public void Dispose()
        {
            // NO OP :)
        }

        public void OnServiceBind(IServiceContext serviceContext)
        {
            m_ServiceContext = serviceContext;

            // Registers a proxy on the global Etw.Core Logger so messages raised inside the
            // library reach this service's logger.
            Logger.AddLogListener(new EtwCoreLoggerProxy(serviceContext.Logger));
        }

        [ServiceEndPointUrl(nameof(ConvertAllEtlFilesToPcap))]
        internal PcapReturnData ConvertAllEtlFilesToPcap(PcapReceiveData pcapReceiveData)
        {
            // ParsedFiles starts empty so early failure returns carry an empty sequence rather
            // than null.
            var returnData = new PcapReturnData { CallResult = new OperationMessage(), ParsedFiles = Enumerable.Empty<string>() };
            var etlFolder = pcapReceiveData.SnifferEtlFolderName;

            // A missing path, a path naming a file, or a null folder name ends the call with
            // Result false before any file is touched.
            if (!Directory.Exists(etlFolder))
            {
                returnData.CallResult.Result = false;
                returnData.CallResult.Message = etlFolder + " is not a directory or does not exits.";

                m_ServiceContext.Logger.Error(returnData.CallResult.Message);

                return returnData;
            }

            // Only the top level of the folder is searched; subfolders are not scanned.
            var etlFiles = Directory.GetFiles(etlFolder, "*.etl");
            if (!etlFiles.Any())
            {
                returnData.CallResult.Result = false;
                returnData.CallResult.Message = etlFolder + " does not contains any etl files.";

                m_ServiceContext.Logger.Error(returnData.CallResult.Message);
                return returnData;
            }

            var parsedEtlFiles = new System.Collections.Generic.List<string>();
            foreach (var etlFile in etlFiles)
            {
                try
                {
                    // Only events from the provider with this fixed GUID are gathered; a file
                    // without such events is logged and skipped, and it does not count as
                    // converted.
                    var etwBuffers = m_EtlFileCollector.GatherBuffer(etlFile, Guid.Parse("2EBAB96C-DFEC-454C-84E9-00CAD4D35B0D"));
                    if (!etwBuffers.Any())
                    {
                        m_ServiceContext.Logger.Error("Could not locate any sniffer related events in " + etlFile + ".");

                        continue;
                    }

                    // The factory chooses a parser from the buffers themselves; if the Cast to
                    // EtwBuffer fails, the exception is caught below. A parser that yields no
                    // bytes skips the file without logging.
                    var pcapDataBuffers = m_PcapVersionParserFactory.GetVersionPcapParser(etwBuffers.Cast<Etw.Core.Api.Buffer.EtwBuffer>()).GetData();
                    if (!pcapDataBuffers.Any())
                    {
                        continue;
                    }

                    // Output sits next to the input with its extension swapped, so a.etl becomes
                    // a.pcap; any existing file at that path is overwritten by WriteAllBytes.
                    var pcapFilePath = Path.ChangeExtension(etlFile, ".pcap");

                    File.WriteAllBytes(pcapFilePath, pcapDataBuffers.ToArray());

                    parsedEtlFiles.Add(pcapFilePath);
                }
                catch (Exception exception)
                {
                    // Exceptions from gathering, parsing or writing are logged, and the loop moves
                    // on to the next file.
                    m_ServiceContext.Logger.Error(exception);
                }
            }

            // True when at least one file converted, even if others failed.
            returnData.CallResult.Result = parsedEtlFiles.Any();
            if (!parsedEtlFiles.Any())
            {
                returnData.CallResult.Message = "Failed to convert all etl files to pcap.";
            }
            else if (parsedEtlFiles.Any() && parsedEtlFiles.Count == etlFiles.Length)
            {
                returnData.CallResult.Message = "Successfully converted all etl files to pcap.";
            }
            else if (parsedEtlFiles.Count < etlFiles.Length)
            {
                // Reached only for partial success; for example, 2 converted out of 5 found gives
                // the message with 2.
                returnData.CallResult.Message = string.Format("Successfully converted {0} etl file to pcap.", parsedEtlFiles.Count);
            }
            returnData.ParsedFiles = parsedEtlFiles;

            return returnData;
        }
    }
}
