/*
 * Watches an ETW provider in real time and, when it reports its stop event, asks the "prinerel"
 * service through the plugin proxy to take a dump. Endpoints start and stop this monitor and a
 * separate collector that writes a telemetry provider to an ETL file. The telemetry collector
 * starts only while the monitor runs. Each collector field doubles as its running flag: null means
 * stopped, and each stop resets it so the next start builds a new session. The service context
 * arrives through OnServiceBind. Until then logging is skipped by null-conditional calls, and a
 * dump request reports the service as offline.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Etw.Core.Api.DataCollector.EtwFile;
using Etw.Core.Api.DataCollector.Factory;
using Etw.Core.Api.DataCollector.Generic.Configuration;
using Etw.Core.Api.DataCollector.Memory;
using Etw.Core.Api.DataCollector.RealTime;
using Etw.Core.Api.DataCollector.RealTime.Consumer;
using Etw.Core.Api.DataCollector.RealTime.Data;
using Newtonsoft.Json.Linq;
using Prinerel.Data.Message;
using Prinerel.Data.Message.Generic;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;
using WtfPlugin.Net.Api.Service.Proxy.Data;

namespace Prinerel.Plugin.Net.Unison
{
    /// <summary>
    /// Event ids of UnisonEtwGuid that ConsumeData acts on; only Stop triggers anything.
    /// </summary>
    internal enum UnisonEtwEventIds
    {
        Stop = 3,
    }

    [ServiceBinding("UnisonService")]
    internal class UnisonService : IWtfService, IRealTimeDataConsumer
    {
        /// <summary>
        /// Provider of the real-time session; ConsumeData also filters incoming events on this
        /// value.
        /// </summary>
        public static readonly Guid UnisonEtwGuid = Guid.Parse("0f8fad53-d9cb-469f-a165-01467728950e");
        /// <summary>
        /// Provider recorded into the ETL file by the telemetry collector.
        /// </summary>
        public static readonly Guid TelemetryEtwGuid = Guid.Parse("11EFBC79-6274-4AD0-A9E7-0A8F243C4EE6");
        private IServiceContext m_ServiceContext;
        /// <summary>
        /// Non-null exactly while the monitor runs; the start and stop endpoints test it in place
        /// of a separate flag.
        /// </summary>
        private IRealTimeDataCollector m_RealTimeDataCollector;
        /// <summary>
        /// Non-null exactly while telemetry collects; its endpoints test it the same way.
        /// </summary>
        private IFileDataCollector m_TelemetryCollector;
        private readonly IDataCollectorFactory m_DataCollectorFactory;
        /// <summary>
        /// Both are rewritten by GetTelemetryConfiguration on every telemetry start.
        /// </summary>
        private string m_PrinerelTempPath = "";
        private string m_FileName = "";


        /// <summary>
        /// The factory builds both collectors, so the factory passed in decides what the endpoints
        /// actually start.
        /// </summary>
        internal UnisonService() : this(DataCollectorFactory.CreateNew())
        { }

        internal UnisonService(IDataCollectorFactory dataCollectorFactory)
        {
            m_DataCollectorFactory = dataCollectorFactory;
        }

        [ServiceEndPointUrl("UnisonStartMonitor")]
        public OperationMessage UnisonStartMonitor()
        {
            // Only a start from the stopped state builds a session; a repeat start returns Result
            // false and leaves the running session alone.
            if (m_RealTimeDataCollector == null)
            {
                m_ServiceContext?.Logger.Info("called Unison service UnisonStartMonitor");
                var realTimeDataConfiguration = GetRealTimeDataConfiguration();
                m_RealTimeDataCollector = m_DataCollectorFactory.GetRealTimeDataCollector(realTimeDataConfiguration);
                // Passing this as the consumer makes ConsumeData the receiver of the session's
                // events.
                m_RealTimeDataCollector.StartCollecting(this);
                m_ServiceContext?.Logger.Info("UnisonStartMonitor Done");
                return new OperationMessage
                {
                    Message = "Unison monitor started successfully",
                    Result = true,
                };
            }

            return new OperationMessage
            {
                Message = "Unison monitor already started",
                Result = false,
            };
        }

        [ServiceEndPointUrl("UnisonStopMonitor")]
        public OperationMessage UnisonStopMonitor()
        {
            // Clearing the field after StopCollecting lets a later start build a fresh session;
            // the telemetry collector is not touched here.
            if (m_RealTimeDataCollector != null)
            {
                m_RealTimeDataCollector?.StopCollecting();
                m_RealTimeDataCollector = null;

                return new OperationMessage
                {
                    Message = "Unison monitor stopped successfully",
                    Result = true,
                };

            }

            return new OperationMessage
            {
                Message = "Unison monitor already stopped",
                Result = false,
            };
        }

        /// <summary>
        /// Builds a session with a 10 ms flush interval, a 0.5 MB flush threshold and a 1 MB
        /// buffer. The name carries the local time down to milliseconds, so each start gets a
        /// distinct session name.
        /// </summary>
        private static RealTimeDataConfiguration GetRealTimeDataConfiguration()
        {
            var unisonProductConfiguration = new RealTimeDataConfiguration
            {
                SessionConfiguration = { BufferFlushTime = TimeSpan.FromMilliseconds(10), SessionName = "prinerel-unison_" + $"{DateTime.Now:MM_dd_yyyy_HH_mm_ss_fff}" , FlushBufferMB = 0.5, SessionBufferMB = 1},
                QueueConfiguration = { FlushAllEventsOnDispose = false },
                ProvidersConfiguration = new List<ProviderConfiguration>(1)
                {
                    new NonManifestProviderConfiguration
                    {
                        // No event ids are excluded at the session, so every event of the provider
                        // arrives and the Stop filter is applied in ConsumeData.
                        EventsToIgnore = Enumerable.Empty<int>(),
                        ProviderId = UnisonEtwGuid,
                    },
                },
            };

            return unisonProductConfiguration;
        }

        /// <summary>
        /// The lock serialises event handling. A Stop event holds it while the dump request runs,
        /// up to 5 s to resolve the service plus 90 s for the call, and later events wait. The
        /// result of the dump is discarded.
        /// </summary>
        public void ConsumeData(IRealTimeData data)
        {
            lock (this)
            {
                // Events from other providers are ignored.
                if (data.ProviderGuid == UnisonEtwGuid )
                {
                    // Only event id 3 starts a dump; every other id of the provider is dropped.
                    if ( data.EventId == (int)UnisonEtwEventIds.Stop)
                        HandleUnisonStopData(data);
                }
            }
        }

        /// <summary>
        /// The event's payload is not read; any Stop event leads to the same dump request.
        /// </summary>
        private OperationReturnDataGeneric<string> HandleUnisonStopData(IRealTimeData data)
        {
            return SendDumpCommand();

           
        }

        /// <summary>
        /// Resolves the "prinerel" service within 5 s and calls its "commands/dump" endpoint with a
        /// 90 s timeout, turning the outcome into a result and message for the caller.
        /// </summary>
        private OperationReturnDataGeneric<string> SendDumpCommand()
        {
            var retMessage = new OperationReturnDataGeneric<string>();
            var serviceProviderConfiguration = new WtfPlugin.Net.Api.Service.Provider.Configuration.ServiceProviderConfiguration
            {
                ServiceName = "prinerel",
                ServiceResolveTimeOut = TimeSpan.FromSeconds(5)
            };


            // A null context also yields a null proxy here, so an unbound service ends in the
            // offline branch.
            var serviceProxy = m_ServiceContext?.ServiceProvider.GetService(ref serviceProviderConfiguration);
            if (serviceProxy == null)
            {
                m_ServiceContext?.Logger.Error($"Error resolving service " + serviceProviderConfiguration.ServiceName);
                retMessage.Message = "PRINEREL service is offline";
                return retMessage;
            }

            var callData = new CallData()
            {
                EndPointUrl = "commands/dump", CallTimeOut = TimeSpan.FromSeconds(90)
            };

            // Serialised through DumpData's attribute, the request body is
            // {"reason":"UnisonReport"}.
            var dumpData = new DumpData() {reason = "UnisonReport"};
            var dumpCallReturnData = serviceProxy
                .Call<OperationMessage, DumpData>(callData, dumpData);

            // Message is set to the proxy's error text, or else to the failed dump's own message;
            // it is null when no return data came back.
            if (dumpCallReturnData == null || dumpCallReturnData.HasError || dumpCallReturnData.Data?.Result == false)
            {
                // The proxy's error text is empty, not null, when the call itself passed.
                var errorMessage = dumpCallReturnData?.HasError == false ? dumpCallReturnData.Data.Message : dumpCallReturnData?.ErrorMessage;
                // The same text that goes into the returned message is logged.
                m_ServiceContext?.Logger.Error(errorMessage);
                retMessage.Result = false;
                retMessage.Message = errorMessage;
                return retMessage;
            }
            // Success requires return data without an error and a dump result that is not false; a
            // null Result in the data also counts as success.
            retMessage.Result = true;
            retMessage.Message = "Successfully executed dump.";
            return retMessage;
        }

        /// <summary>
        /// The real-time monitor and a running telemetry collector are stopped here.
        /// </summary>
        public void Dispose()
        {
            m_ServiceContext?.Logger.Info("called Unison service m_RealTimeDataCollector.StopCollecting()");
            m_RealTimeDataCollector?.StopCollecting();
            m_RealTimeDataCollector = null;
            // Telemetry is stopped on its own, since it can still run after the monitor was
            // stopped.
            m_TelemetryCollector?.StopCollecting();
            m_TelemetryCollector = null;
        }

        /// <summary>
        /// Until this runs, m_ServiceContext is null: logging is skipped, and SendDumpCommand and
        /// GetTempDir resolve no service.
        /// </summary>
        public void OnServiceBind(IServiceContext serviceContext)
        {
            m_ServiceContext = serviceContext;
        }

        [ServiceEndPointUrl("UnisonTelemetryStartCollect")]
        public OperationMessage UnisonTelemetryStartCollect()
        {
            m_ServiceContext?.Logger.Info("UnisonTelemetryStartCollect");
            // A running monitor is checked only here, so stopping the monitor later leaves
            // telemetry collecting.
            if (m_RealTimeDataCollector == null)
            {
                return new OperationMessage
                {
                    Message = "Unison telemetry cannot be started",
                    Result = false,
                };
            }
            else
            {
                if (m_TelemetryCollector == null)
                {
                    m_ServiceContext?.Logger.Info("called Unison service UnisonTelemetryStartCollect");
                    // This performs the "db" lookup in GetTempDir, which can take up to 5 s to
                    // resolve plus 60 s for the call before the collector is created.
                    var fileDataConfiguration = GetTelemetryConfiguration();
                    m_TelemetryCollector = m_DataCollectorFactory.GetEtlFileCollector(fileDataConfiguration);
                    // No consumer is passed; the events go only to the ETL file.
                    m_TelemetryCollector.StartCollecting();
                    m_ServiceContext?.Logger.Info($" Done");
                    return new OperationMessage
                    {
                        Message = "Unison telemetry collector started successfully",
                        Result = true,
                    };
                }
                return new OperationMessage
                {
                    Message = "Unison telemetry collector already started",
                    Result = false,
                };
            }
        }

        [ServiceEndPointUrl("UnisonTelemetryStopCollect")]
        public OperationMessage UnisonTelemetryStopCollect()
        {
            m_ServiceContext?.Logger.Info("UnisonTelemetryStopCollect");
            // Clearing the field lets the next start create a new file with a new timestamp.
            if (m_TelemetryCollector != null)
            {
                m_TelemetryCollector?.StopCollecting();
                m_TelemetryCollector = null;

                return new OperationMessage
                {
                    Message = "Unison telemetry collector stopped successfully",
                    Result = true,
                };
            }

            return new OperationMessage
            {
                Message = "Unison telemetry collector already stopped",
                Result = false,
            };
        }

        /// <summary>
        /// This overwrites m_FileName and m_PrinerelTempPath on every start, so they always describe the
        /// most recent session.
        /// </summary>
        private FileDataConfiguration GetTelemetryConfiguration()
        {
            // The same stamped name serves as the session name and, with ".etl" appended, as the
            // file name.
            m_FileName = "prinerel-unison-telemetry_" + $"{DateTime.Now:MM_dd_yyyy_HH_mm_ss_fff}";
            m_ServiceContext?.Logger.Info(m_FileName);
            // If the temp path lookup fails, the path is empty and the file is made in the
            // working directory (a full path: the collector makes the file's folder first).
            m_PrinerelTempPath = GetTempDir();
            // With a temp path of "D:\out", FilePath becomes
            // "D:\out\prinerel-unison-telemetry_<stamp>.etl".
            var unisonProductConfiguration = new FileDataConfiguration()
            {
                SessionConfiguration = { BufferFlushTime = TimeSpan.FromMilliseconds(10), SessionName = m_FileName, FlushBufferMB = 0.5, SessionBufferMB = 1 },
                FilePath = Path.GetFullPath(Path.Combine(m_PrinerelTempPath, m_FileName + ".etl")),
                ProvidersConfiguration = new[]
                {
                    new ManifestProviderConfiguration
                         {
                             ProviderId = TelemetryEtwGuid,
                         },
                },
            };
            return unisonProductConfiguration;
        }

        /// <summary>
        /// Asks the "db" service for the value under "temp_output_path". It returns an empty string
        /// when no service resolves, when the call reports an error or an empty value, or when any
        /// exception is thrown, which is logged.
        /// </summary>
        private string GetTempDir()
        {
            string tempPath = string.Empty;
            var serviceProviderConfiguration = new WtfPlugin.Net.Api.Service.Provider.Configuration.ServiceProviderConfiguration
                                               {
                                                   ServiceName = "db",
                                                   ServiceResolveTimeOut = TimeSpan.FromSeconds(5)
                                               };
            try
            {
                var serviceProxy = m_ServiceContext?.ServiceProvider.GetService(ref serviceProviderConfiguration);
                if (serviceProxy == null)
                {
                    return tempPath;
                }

                var callData = new CallData() { EndPointUrl = "get", CallTimeOut = TimeSpan.FromSeconds(60) };
                // The request body is {"key":"temp_output_path"}.
                var paramData = new JObject();
                paramData["key"] = "temp_output_path";
                var result = serviceProxy
                    .Call<string, JObject>(callData, paramData);
                // All three checks must hold before the path is taken; otherwise tempPath stays
                // empty.
                if (result != null && result.HasError == false && result.Data.Length > 0)
                {
                    tempPath = result.Data;
                }
                // This is logged even when the result is empty.
                m_ServiceContext?.Logger.Info("GetTempDir returned "+ tempPath);
            }
            catch (Exception ex)
            {
                m_ServiceContext?.Logger.Error(string.Format("Exception: {0}.", ex));
            }
            return tempPath;
        }
    }
}
