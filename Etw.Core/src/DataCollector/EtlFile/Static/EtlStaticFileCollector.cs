/*
 * Reads an ETL file without decoding it and keeps only the events from one provider, copying the
 * id, version, timestamp and raw event bytes into EtwBuffer objects.
 */
namespace Etw.Core.DataCollector.EtlFile.Static
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Api.Buffer;
    using global::Microsoft.Diagnostics.Tracing;
    using Log;
    using Api.DataCollector.EtlFile;
    internal class EtlStaticFileCollector : IEtlFileCollector
    {
        /// <summary>
        /// Logs an error and returns an empty sequence when the file does not exist.
        /// </summary>
        public IEnumerable<IEtwBuffer> GatherBuffer(string dataFilePath, System.Guid supportedId)
        {
            if (!File.Exists(dataFilePath))
            {
                InternalLog.LogError($"file: {dataFilePath} does not exist");
                return Enumerable.Empty<IEtwBuffer>();
            }
            InternalLog.LogTrace($"Starting to process file: {dataFilePath}");
            var retBuffer = new List<EtwBuffer>();
            using (var etl = new ETWTraceEventSource(dataFilePath))
            {
                // Lost events are only logged, at debug level, and processing continues.
                if (etl.EventsLost != 0)
                {
                    InternalLog.LogDebug(string.Format("WARNING: there were {0} lost events", etl.EventsLost));
                }
                var badguids = 0;
                etl.AllEvents += data =>
                {
                    // Events are matched against supportedId by provider GUID; all other events
                    // are dropped.
                    if (supportedId == data.ProviderGuid)
                    {
                        retBuffer.Add(new EtwBuffer()
                        {
                            Id = (int)data.ID,
                            Version = data.Version,
                            SysDateTime = data.TimeStamp,
                            Data = data.EventData()
                        });
                    }
                };
                // Process blocks until the whole file has been read, so retBuffer is complete
                // afterwards.
                etl.Process();
                InternalLog.LogTrace("Total of bad GUIDs " + badguids.ToString());
                InternalLog.LogTrace("Done reading file.");
                return retBuffer;
            }
        }
    }
}
