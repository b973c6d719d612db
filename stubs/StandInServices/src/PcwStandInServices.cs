// Stand-ins for the performance-counter services ("pcwservice", recorded sessions, and
// "pcwrtservice", live sessions), which sample the counters of another machine: each sample
// reports every configured counter with how many samples its session has taken.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Prinerel.Data.Message;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;

namespace StandIn.Services
{
    /// <summary>
    /// A session's counters and its sample count.
    /// </summary>
    internal class CounterSession
    {
        private readonly JToken[] m_Counters;
        private int m_Samples;

        internal CounterSession(JToken counters)
        {
            m_Counters = counters is JArray array ? array.ToArray() : new[] { counters };
        }

        internal JArray Sample()
        {
            m_Samples++;
            return new JArray(m_Counters.Select(counter => new JObject { ["Counter"] = counter.DeepClone(), ["Value"] = m_Samples }));
        }
    }

    [ServiceBinding("pcwrtservice")]
    internal class PcwRtStandInService : IWtfService
    {
        private readonly Dictionary<string, CounterSession> m_Sessions = new();
        private int m_NextSessionId;

        public void OnServiceBind(IServiceContext serviceContext)
        {
        }

        public void Dispose()
        {
        }

        [ServiceEndPointUrl("start_rt_session")]
        internal OperationMessage StartRtSession(JToken counters)
        {
            lock (m_Sessions)
            {
                var sessionId = $"rt-{++m_NextSessionId}";
                m_Sessions[sessionId] = new CounterSession(counters);
                return new OperationMessage { Result = true, Message = sessionId };
            }
        }

        [ServiceEndPointUrl("stop_rt_session")]
        internal OperationMessage StopRtSession(JObject sessionData)
        {
            lock (m_Sessions)
            {
                var sessionId = (string)sessionData["SessionId"];
                return sessionId != null && m_Sessions.Remove(sessionId)
                    ? new OperationMessage { Result = true, Message = $"Session {sessionId} stopped." }
                    : new OperationMessage { Result = false, Message = $"No session {sessionId}." };
            }
        }

        [ServiceEndPointUrl("stop_all_rt_sessions")]
        internal OperationMessage StopAllRtSessions(JToken _)
        {
            lock (m_Sessions)
            {
                var count = m_Sessions.Count;
                m_Sessions.Clear();
                return new OperationMessage { Result = true, Message = $"{count} sessions stopped." };
            }
        }

        [ServiceEndPointUrl("count_rt_sessions")]
        internal OperationMessage CountRtSessions(JToken _)
        {
            lock (m_Sessions)
            {
                return new OperationMessage { Result = true, Message = m_Sessions.Count.ToString() };
            }
        }

        /// <summary>
        /// Takes one sample of the session's counters; an unknown session throws.
        /// </summary>
        [ServiceEndPointUrl("get_samples_rt")]
        internal JArray GetSamplesRt(JObject sessionData)
        {
            lock (m_Sessions)
            {
                var sessionId = (string)sessionData["SessionId"];
                if (sessionId == null || !m_Sessions.TryGetValue(sessionId, out var session))
                {
                    throw new KeyNotFoundException($"No session {sessionId}.");
                }

                return new JArray { session.Sample() };
            }
        }
    }

    [ServiceBinding("pcwservice")]
    internal class PcwStandInService : IWtfService
    {
        private readonly object m_Lock = new();
        private CounterSession m_Session;

        public void OnServiceBind(IServiceContext serviceContext)
        {
        }

        public void Dispose()
        {
        }

        [ServiceEndPointUrl("start_session")]
        internal OperationMessage StartSession(JToken configuration)
        {
            lock (m_Lock)
            {
                if (m_Session != null)
                {
                    return new OperationMessage { Result = false, Message = "A session is already running." };
                }

                m_Session = new CounterSession(configuration);
                return new OperationMessage { Result = true, Message = "Session started." };
            }
        }

        [ServiceEndPointUrl("stop_session")]
        internal OperationMessage StopSession(JToken _)
        {
            lock (m_Lock)
            {
                var wasRunning = m_Session != null;
                m_Session = null;
                return new OperationMessage { Result = wasRunning, Message = wasRunning ? "Session stopped." : "No session is running." };
            }
        }

        /// <summary>
        /// Takes one sample of the running session's counters; without a session it throws.
        /// </summary>
        [ServiceEndPointUrl("sample")]
        internal JArray Sample(JToken _)
        {
            lock (m_Lock)
            {
                return m_Session?.Sample() ?? throw new System.InvalidOperationException("No session is running.");
            }
        }
    }
}
