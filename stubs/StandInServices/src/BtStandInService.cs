// Stand-in for the Bluetooth service ("bt") of the device's host: it keeps the configuration it
// was started with and whether it traces; stopping a trace writes what was traced into the folder
// it is given.
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;

namespace StandIn.Services
{
    [ServiceBinding("bt")]
    internal class BtStandInService : IWtfService
    {
        private readonly object m_Lock = new();
        private JObject m_Configuration = new();
        private DateTime? m_TraceStart;

        public void OnServiceBind(IServiceContext serviceContext)
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// {"host","fw"}: applies the configuration and starts tracing.
        /// </summary>
        [ServiceEndPointUrl("config_start")]
        internal JObject ConfigStart(JObject configuration)
        {
            lock (m_Lock)
            {
                m_Configuration = configuration;
                m_TraceStart = DateTime.Now;
                return State();
            }
        }

        [ServiceEndPointUrl("trace_start")]
        internal JObject TraceStart(JObject request)
        {
            lock (m_Lock)
            {
                m_TraceStart ??= DateTime.Now;
                return State();
            }
        }

        /// <summary>
        /// {"stopFolder"}: stops tracing and writes bt_trace.log there.
        /// </summary>
        [ServiceEndPointUrl("trace_stop")]
        internal JObject TraceStop(JObject request)
        {
            lock (m_Lock)
            {
                var stopFolder = (string)request["stopFolder"];
                Directory.CreateDirectory(stopFolder);
                File.WriteAllText(Path.Combine(stopFolder, "bt_trace.log"),
                    $"host {m_Configuration["host"]}, fw {m_Configuration["fw"]}, traced from {m_TraceStart:O} to {DateTime.Now:O}{Environment.NewLine}");
                m_TraceStart = null;
                return State();
            }
        }

        private JObject State()
        {
            return new JObject { ["host"] = m_Configuration["host"], ["fw"] = m_Configuration["fw"], ["tracing"] = m_TraceStart != null };
        }
    }
}
