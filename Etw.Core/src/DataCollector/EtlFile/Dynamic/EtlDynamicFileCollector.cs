/*
 * Reads an ETL file and decodes its events with a provider manifest, returning one EtwBuffer per
 * accepted event with its raw data and named payload values. GatherBuffer locates the manifest and
 * registers it with a DynamicTraceEventParser. EventsToObserve then checks each event name against
 * the filters copied at construction, and AddEtwBuffer runs as the callback for each accepted
 * event.
 */
namespace Etw.Core.DataCollector.EtlFile.Dynamic
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Microsoft.Diagnostics.Tracing;
    using Microsoft.Diagnostics.Tracing.Parsers;
    using Api.Buffer;
    using Log;
    using Api.DataCollector.EtlFile;
    using System;
    internal class EtlDynamicFileCollector : IEtlFileCollector
    {
        private const string UnKnown = "unknown";
        private readonly string m_ManifestFilePath;
        private readonly List<string> m_Filters;
        internal EtlDynamicFileCollector(EtlFileData etlFileData)
        {
            m_ManifestFilePath = etlFileData.ManifestFilePath;
            // Copied with ToList, so later changes to the source sequence do not affect filtering.
            m_Filters = etlFileData.Filters.ToList();
        }
        public IEnumerable<IEtwBuffer> GatherBuffer(string dataFilePath, System.Guid supportedId)
        {
            if (!File.Exists(dataFilePath))
            {
                InternalLog.LogError($"file: {dataFilePath} does not exist");
                return Enumerable.Empty<IEtwBuffer>();
            }

            InternalLog.LogTrace($"Starting to process file: {dataFilePath}");
            // A missing manifest ends processing with an empty result before the file is opened.
            var manifestFilePath = FindManifestFilePath();
            if (string.IsNullOrEmpty(manifestFilePath))
            {
                return Enumerable.Empty<EtwBuffer>();
            }
            var retBuffer = new List<EtwBuffer>();
            // Process reads the whole file synchronously and calls the callback for each accepted
            // event, so retBuffer is complete when it returns; the source is disposed after the
            // return value is taken.
            using (var etl = new ETWTraceEventSource(dataFilePath))
            {
                var parser = new DynamicTraceEventParser(etl);
                var providerManifest = new ProviderManifest(manifestFilePath);
                providerManifest.ValidateManifest();
                parser.AddDynamicProvider(providerManifest, false);
                parser.AddCallbackForProviderEvents(EventsToObserve, (data) => { AddEtwBuffer(data, retBuffer); });
                etl.Process();
                return retBuffer;
            }
        }

        /// <summary>
        /// Only the file name of the configured manifest path is used. The search covers the
        /// executing assembly's directory and all its subdirectories for *.man files, and returns
        /// the first file whose name matches with a case-sensitive comparison, or null if none
        /// does.
        /// </summary>
        private string FindManifestFilePath()
        {
            var manifestFiles = Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "*.man", SearchOption.AllDirectories);
            var manifestFileName = Path.GetFileName(m_ManifestFilePath);
            return manifestFiles.FirstOrDefault((file) => Path.GetFileName(file) == manifestFileName);
        }

        private void AddEtwBuffer(TraceEvent data, List<EtwBuffer> buffer)
        {
            buffer.Add(new EtwBuffer
            {
                Id = (int)data.ID,
                Version = data.Version,
                SysDateTime = data.TimeStamp,
                Data = data.EventData(),
                Payloads = GetPayloads(data)
            });

        }
        
        private EventFilterResponse EventsToObserve(string providerName, string eventName)
        {
            // Events named unknown, in any letter case, are always rejected before the filters are
            // consulted.
            if (eventName.ToLower() == UnKnown)
            {
                return EventFilterResponse.RejectEvent;
            }
            // Accepts the event when any filter is a case-insensitive substring of its name.
            if (m_Filters.Any((filter) => eventName.IndexOf(filter,0,StringComparison.InvariantCultureIgnoreCase) > -1))
            {
                // For example, the filter rx accepts an event named RxDone.
                return EventFilterResponse.AcceptEvent;
            }
            // With an empty filter list every event ends up here, so nothing is collected.
            return EventFilterResponse.RejectEvent;
        }

        private Dictionary<string, object> GetPayloads(TraceEvent data)
        {
            // Maps each payload name to its value; duplicate names would make ToDictionary throw.
            return data.PayloadNames.ToDictionary(payLoad => payLoad, data.PayloadByName);
        }
    }
}
