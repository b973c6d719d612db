/*
 * Starts and stops named file-based ETW collection sessions, and reads events for chosen providers
 * out of existing ETL files. Running collectors are held in a concurrent dictionary keyed by
 * session name. A start stops and replaces any collector already held under that name, and a stop
 * removes the collector and returns what its StopCollecting yields. Parsing drops requests whose
 * file is missing or that have no providers, runs one task per file, and reads buffers per
 * provider through the lazily created factory. OnServiceBind must run first, because the error
 * paths log through the bound context.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Etw.Core.Api.DataCollector.EtlFile;
using Etw.Core.Api.DataCollector.EtwFile;
using Etw.Core.Api.DataCollector.Factory;
using Etw.Core.Api.DataCollector.Generic.Configuration;
using Newtonsoft.Json;
using Prinerel.API.Plugin.Net.Data;
using Prinerel.API.Plugin.Net.Data.Etw;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;

namespace Prinerel.API.Plugin.Net.API
{
    /// <summary>
    ///     ApiEtwService is an WTF service that starts and stops file based ETW sessions
    ///     and parses ETW files into events.
    /// </summary>
    [ServiceBinding("ApiEtwService")]
    internal class ApiEtwService : IWtfService
    {
        /// <summary>
        /// Assigned only in OnServiceBind; the validation and catch paths dereference its Logger,
        /// so calling an endpoint before binding throws instead of returning a failure result.
        /// </summary>
        private IServiceContext m_ServiceContext;
        /// <summary>
        /// Shared by Dispose and both session endpoints, which may run concurrently. Its
        /// concurrency level is twice the processor count and its initial capacity is 13.
        /// </summary>
        private readonly ConcurrentDictionary<string, IFileDataCollector> m_currentSessions;
        /// <summary>
        /// Lazy, so the factory is built on the first start or parse. The default Lazy mode is
        /// thread-safe, so concurrent first uses still build only one factory.
        /// </summary>
        private readonly Lazy<IDataCollectorFactory> m_dataCollectorFactory;

        /// <summary>
        /// Uses DataCollectorFactory.CreateNew; the other constructor lets a caller supply a
        /// different factory.
        /// </summary>
        internal ApiEtwService() : this(new Lazy<IDataCollectorFactory>(DataCollectorFactory.CreateNew)) { }

        internal ApiEtwService(Lazy<IDataCollectorFactory> dataCollectorFactory)
        {
            m_dataCollectorFactory = dataCollectorFactory;
            m_currentSessions = new ConcurrentDictionary<string, IFileDataCollector>(Environment.ProcessorCount * 2, 13);
        }

        public void Dispose()
        {
            // Stops every held collector but leaves the entries in the dictionary. Enumerating a
            // ConcurrentDictionary does not throw if another thread changes it meanwhile.
            foreach (var fileDataCollector in m_currentSessions.Values)
            {
                fileDataCollector.StopCollecting();
            }
        }

        public void OnServiceBind(IServiceContext serviceContext)
        {
            m_ServiceContext = serviceContext;
        }

        #region API

        #region Session Controlling
        /// <summary>
        /// Start ETW session
        /// </summary>
        /// <returns>Operation result</returns>
        /// <remarks>session is file based.</remarks>
        [ServiceEndPointUrl("StartETWSession")]
        internal OperationReturnDataGeneric<string> StartETWSession(ApiFileDataConf fileDataConf)
        {
            var result = new OperationReturnDataGeneric<string>();
            // Only the name and the list are checked here. The provider loop below runs outside
            // the try, so a malformed ProviderId or a null EventsToIgnore throws to the caller
            // rather than becoming a failure result.
            if (string.IsNullOrEmpty(fileDataConf.SessionName) || fileDataConf.Providers == null)
            {
                m_ServiceContext.Logger.Info("Error: Missing parameters - provider or Session name.");
                result.Message = "Error: Missing parameters - provider or Session name.";
                return result;
            }
            //create a provider configuration, accordingly as in the file.
            var providers = new List<ProviderConfiguration>();
            var fileDataConfiguration = new FileDataConfiguration { ProvidersConfiguration = providers };
            foreach (var providerConf in fileDataConf.Providers)
            {
                var provider = new ProviderConfiguration
                {
                    ProviderId = Guid.Parse(providerConf.ProviderId),
                    EventsToIgnore = providerConf.EventsToIgnore.ToArray()
                };
                providers.Add(provider);
            }
            fileDataConfiguration.SessionConfiguration.SessionName = fileDataConf.SessionName;
            //apply other conf. 
            if (fileDataConf.MaxFileSize > 0)
            {
                fileDataConfiguration.FileMaxSizeMegaBytes = fileDataConf.MaxFileSize;
            }
            if (!string.IsNullOrEmpty(fileDataConf.FilePath))
            {
                fileDataConfiguration.FilePath = fileDataConf.FilePath;
            }
            try
            {
                //check for existing session
                IFileDataCollector currentFileDataCollector;
                // Restarting under a name that is in use stops the old collector before the new
                // one is created.
                if (m_currentSessions.TryRemove(fileDataConf.SessionName, out currentFileDataCollector))
                {
                    currentFileDataCollector.StopCollecting();
                }
                //setup file session. 
                var fileDataCollector = m_dataCollectorFactory.Value.GetEtlFileCollector(fileDataConfiguration);
                //start file session
                fileDataCollector.StartCollecting();
                //save collector for session, stopping the one a concurrent start saved meanwhile
                while (!m_currentSessions.TryAdd(fileDataConf.SessionName, fileDataCollector))
                {
                    // TryAdd fails only if another start stored a collector under this name after
                    // the removal above. That collector is stopped and evicted, and the loop
                    // retries until this call's collector is stored, so the latest start wins.
                    if (m_currentSessions.TryRemove(fileDataConf.SessionName, out currentFileDataCollector))
                    {
                        currentFileDataCollector.StopCollecting();
                    }
                }

                //success
                result.Result = true;
                result.Message =
                    $"Successfully started {fileDataConf.SessionName} ETW session.";
                // The session name is echoed back because it is the key StopETWSession needs.
                result.Data = fileDataConf.SessionName;
            }

            catch (Exception exception)
            {
                // If the factory or StartCollecting throws, nothing is stored for this name, and
                // Result is never set to true.
                m_ServiceContext.Logger.Info($"Error: Starting ETW file session has failed {exception}.");
                result.Message = $"Error: Starting ETW file session has failed - {exception}.";
            }
            return result;
        }

        /// <summary>
        /// stop ETW session
        /// </summary>
        /// <returns>Session files as list</returns>
        [ServiceEndPointUrl("StopETWSession")]
        internal OperationReturnDataGeneric<IEnumerable<string>> StopETWSession(ApiReceiveEtwSession session)
        {
            var result = new OperationReturnDataGeneric<IEnumerable<string>>();
            if (string.IsNullOrEmpty(session.SessionName))
            {
                m_ServiceContext.Logger.Info("Error: Missing parameters - Session name.");
                result.Message = "Error: Missing parameters - Session name.";
                return result;
            }
            try
            {
                //check for existing session
                IFileDataCollector fileDataCollector;
                // The entry is removed before StopCollecting runs. If stopping throws, the session
                // is already forgotten, and a later stop reports that it was not started.
                if (m_currentSessions.TryRemove(session.SessionName, out fileDataCollector))
                {
                    var gatherResults = fileDataCollector.StopCollecting();
                    result.Result = true;
                    result.Message =
                        $"Successfully stopped {session.SessionName}.";
                    result.Data = gatherResults;
                }
                else
                {
                    result.Result = false;
                    result.Message = "ETW File Session was not started.";
                }
            }
            catch (Exception exception)
            {
                m_ServiceContext.Logger.Info($"Error: stop ETW file session has failed {exception}.");
                result.Message = $"Error: Stop ETW file session has failed - {exception}.";
            }
            return result;
        }
        #endregion

        #region Parsing
        /// <summary>
        /// Parse ETW file data into Buffers
        /// </summary>
        /// <returns>gathered buffers</returns>
        [ServiceEndPointUrl("ParseEtlFiles")]
        internal async Task<OperationReturnDataGeneric<EtwEvents>> ParseEtlFiles(EtwFileParseDataConfig etwFileParseDataConfig)
        {
            // This is a deferred query. File.Exists is re-evaluated by Any, by the ToList in
            // ParseEtlFilesDataInternal and by the path join in the message. Example: with three
            // entries, one of them naming a missing file, two files are parsed and two paths are
            // listed.
            IEnumerable<EtwFileParseData> parseData = etwFileParseDataConfig?.ParseData?.Where(
                etlParseData => File.Exists(etlParseData.EtlFilePath) && etlParseData.Providers != null);
            // A null config, a null ParseData and a list with no valid entry all give the same
            // failure result.
            if (parseData?.Any() != true)
                return await Task.FromResult(
                    new OperationReturnDataGeneric<EtwEvents>
                    {
                        Result = false,
                        Message = "ParseData has no valid configuration."
                    });
            // An exception thrown inside a file task reaches here as an AggregateException raised
            // by Task.WaitAll.
            var events = await ParseEtlFilesDataInternal(parseData);
            return new OperationReturnDataGeneric<EtwEvents>
            {
                Result = true,
                Message = $"Successfully parsed {string.Join(";", parseData.Select(fileData => fileData.EtlFilePath))}",
                Data = new EtwEvents
                {
                    Events = events
                }
            };
        }
        #endregion

        #endregion

        #region private
        /// <summary>
        /// Parse ETW file data into Buffers Internal part
        /// </summary>
        private Task<IEnumerable<EtwEvent>> ParseEtlFilesDataInternal(
            IEnumerable<EtwFileParseData> etwFileParseDatas)
        {
            // Task.Run keeps the blocking WaitAll on a pool thread rather than the caller's
            // thread.
            return Task.Run(() =>
            {
                // Every file task is started before the wait. SelectMany concatenates the results
                // in input file order, not in completion order.
                var taskList = new List<Task<IEnumerable<EtwEvent>>>();

                //create a task per each file
                etwFileParseDatas.ToList().ForEach(etwFileParseData => taskList.Add(ParseEtlFileDataInternal(etwFileParseData)));
                //wait for all of them to finish
                Task.WaitAll(taskList.ToArray());

                //gather all results to a single result
                return taskList.SelectMany(task => task.Result);
            });
        }
        /// <summary>
        /// Parse ETW file data into Buffers Internal part
        /// </summary>
        private Task<IEnumerable<EtwEvent>> ParseEtlFileDataInternal(EtwFileParseData etwFileParseData)
        {
            // Providers.SelectMany is deferred, so this task only builds the query. GatherBuffer
            // actually runs when the final sequence is enumerated, and it runs again on each
            // enumeration.
            return Task.Run(() =>
            {
                //for each provider we will create EtwEvent. 
                return etwFileParseData.Providers.SelectMany(provider =>
                {
                    // A separate collector is requested for each provider with a default
                    // configuration; it is used only to read that provider's buffers from the
                    // file. A provider string that is not a valid GUID makes Guid.Parse throw a
                    // FormatException.
                    var buffers = m_dataCollectorFactory.Value.GetEtlFileCollector(default(EtlFileData))
                       .GatherBuffer(etwFileParseData.EtlFilePath, Guid.Parse(provider));
                    if (!buffers.Any())
                    {
                        return Enumerable.Empty<EtwEvent>();
                    }
                    // Each buffer becomes one event. SystemTime is stored with DateTime.ToBinary,
                    // which keeps the DateTimeKind and can be reversed with DateTime.FromBinary.
                    // ProviderGuid keeps the provider string exactly as the caller sent it.
                    return buffers.Select(buffer => new EtwEvent
                    {
                        EventId = buffer.Id,
                        EventVersion = buffer.Version,
                        SystemTime = buffer.SysDateTime.ToBinary(),
                        EventData = buffer.Data.ToList(),
                        ProviderGuid = provider
                    });
                });
            });
        }
        #endregion
    }
}
