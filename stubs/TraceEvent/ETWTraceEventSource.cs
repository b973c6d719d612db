// Stand-in for ETWTraceEventSource (Microsoft.Diagnostics.Tracing, package Microsoft.Diagnostics.Tracing.TraceEvent),
// compiled where ETW does not exist: reads the events of a stand-in .etl file (format in TraceEvent.cs), or follows a
// live session (TraceEventSession.cs), raising AllEvents for each event.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Diagnostics.Tracing.Session;

namespace Microsoft.Diagnostics.Tracing
{
    internal class ETWTraceEventSource : IDisposable
    {
        private readonly List<TraceEvent> m_FileEvents;
        private readonly TraceEventSession m_Session;
        private volatile bool m_StopRequested;

        public ETWTraceEventSource(string fileName) : this(fileName, TraceEventSourceType.FileOnly)
        {
        }

        public ETWTraceEventSource(string fileOrSessionName, TraceEventSourceType type)
        {
            if (type == TraceEventSourceType.Session)
                m_Session = TraceEventSession.GetActiveSession(fileOrSessionName);
            else
                m_FileEvents = StandInEventFile.ReadFile(fileOrSessionName);
        }

        public event Action<TraceEvent> AllEvents;

        public int EventsLost => 0;

        /// <summary>
        /// A file is read through once (true). A session is polled until StopProcessing (false) or until the session
        /// stops (true).
        /// </summary>
        public bool Process()
        {
            if (m_Session == null)
            {
                m_FileEvents.ForEach(traceEvent => AllEvents?.Invoke(traceEvent));
                return true;
            }
            while (!m_StopRequested && m_Session.IsActive)
            {
                m_Session.ReadCollected().ForEach(line => AllEvents?.Invoke(StandInEventFile.Parse(line)));
                Thread.Sleep(10);
            }
            return !m_StopRequested;
        }

        public void StopProcessing() => m_StopRequested = true;

        public void Dispose() => StopProcessing();
    }
}
