// Stand-in for TraceEventSession (Microsoft.Diagnostics.Tracing.Session, package Microsoft.Diagnostics.Tracing.TraceEvent),
// compiled where ETW does not exist. A session collects the events appended to the live event file after it starts
// (TraceEvent.cs), of its enabled providers and not in their EventIDsToDisable. A file session writes them to its .etl
// file (stand-in format) at Flush and Stop; with MultiFileMB set, to numbered files beside it (trace1.etl, trace2.etl...)
// of at most that size. A real-time session hands them to its ETWTraceEventSource.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Diagnostics.Tracing.Session
{
    internal enum TraceEventSessionOptions { Create }

    internal class TraceEventProviderOptions
    {
        public IList<int> EventIDsToDisable { get; set; }
    }

    internal class TraceEventSession : IDisposable
    {
        private static readonly ConcurrentDictionary<string, TraceEventSession> ActiveSessions = new ConcurrentDictionary<string, TraceEventSession>();
        private readonly Dictionary<Guid, IList<int>> m_EnabledProviders = new Dictionary<Guid, IList<int>>();
        private readonly string m_LiveFilePath = StandInEventFile.LiveFilePath;
        private readonly string m_FileName;
        private long m_LiveFileOffset;
        private string m_CurrentFile;
        private int m_FileNumber;

        public TraceEventSession(string sessionName, TraceEventSessionOptions options) : this(sessionName, null, options)
        {
        }

        public TraceEventSession(string sessionName, string fileName, TraceEventSessionOptions options = TraceEventSessionOptions.Create)
        {
            SessionName = sessionName;
            m_FileName = fileName;
            m_LiveFileOffset = File.Exists(m_LiveFilePath) ? new FileInfo(m_LiveFilePath).Length : 0;
            if (ActiveSessions.TryGetValue(sessionName, out TraceEventSession existingSession))
                existingSession.Stop(true);
            ActiveSessions[sessionName] = this;
        }

        public string SessionName { get; }
        public bool IsActive { get; private set; } = true;
        public float CpuSampleIntervalMSec { get; set; }
        public int CircularBufferMB { get; set; }
        public int BufferQuantumKB { get; set; }
        public int BufferSizeMB { get; set; }
        public int EnableProviderTimeoutMSec { get; set; }
        public int MultiFileMB { get; set; }

        public bool EnableProvider(Guid providerGuid, TraceEventLevel providerLevel, ulong matchAnyKeywords, TraceEventProviderOptions options)
        {
            lock (m_EnabledProviders)
                m_EnabledProviders[providerGuid] = options?.EventIDsToDisable ?? new List<int>();
            return false;
        }

        /// <summary>
        /// A file session writes what it collected since the last flush to its file.
        /// </summary>
        public void Flush()
        {
            if (m_FileName == null)
                return;
            if (m_CurrentFile == null)
                OpenNextFile();
            foreach (var line in ReadCollected())
            {
                if (MultiFileMB > 0 && new FileInfo(m_CurrentFile).Length >= MultiFileMB * 1024L * 1024L)
                    OpenNextFile();
                File.AppendAllText(m_CurrentFile, line + "\n");
            }
        }

        public bool Stop(bool noThrow = false)
        {
            if (!IsActive)
                return false;
            Flush();
            IsActive = false;
            ActiveSessions.TryRemove(new KeyValuePair<string, TraceEventSession>(SessionName, this));
            return true;
        }

        public void Dispose() => Stop(true);

        internal static TraceEventSession GetActiveSession(string sessionName)
        {
            if (!ActiveSessions.TryGetValue(sessionName, out TraceEventSession session))
                throw new FileNotFoundException($"No session named {sessionName} is active.");
            return session;
        }

        /// <summary>
        /// The lines appended to the live event file since the last read that this session collects.
        /// </summary>
        internal List<string> ReadCollected()
        {
            lock (m_EnabledProviders)
                return StandInEventFile.ReadAppended(m_LiveFilePath, ref m_LiveFileOffset).Where(IsCollected).ToList();
        }

        private bool IsCollected(string line)
        {
            var traceEvent = StandInEventFile.Parse(line);
            return m_EnabledProviders.TryGetValue(traceEvent.ProviderGuid, out IList<int> disabledIds) && !disabledIds.Contains(traceEvent.ID);
        }

        private void OpenNextFile()
        {
            m_CurrentFile = MultiFileMB > 0 ? Path.ChangeExtension(m_FileName, null) + ++m_FileNumber + ".etl" : m_FileName;
            File.WriteAllText(m_CurrentFile, StandInEventFile.Marker + "\n");
        }
    }
}
