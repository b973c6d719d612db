// Stand-in for the sensing service ("SensingService"), which runs on the sensing device's own
// machine: it keeps the settings it is sent and answers from them.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Prinerel.Data.Message;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;

namespace StandIn.Services
{
    [ServiceBinding("SensingService")]
    internal class SensingStandInService : IWtfService
    {
        private readonly object m_Lock = new();
        private readonly List<string> m_SentDhcs = new();
        private bool m_AutoRecovery;
        private bool m_Collecting;
        private string m_LogPrefix = string.Empty;
        private string m_TestTag;

        public void OnServiceBind(IServiceContext serviceContext)
        {
        }

        public void Dispose()
        {
        }

        [ServiceEndPointUrl("SetTestTagToSensingLog")]
        internal OperationMessage SetTestTag(JToken tag) => Update(() => m_TestTag = tag.ToString(Newtonsoft.Json.Formatting.None), () => $"Test tag {m_TestTag} written to {m_LogPrefix}sensing.log.");

        [ServiceEndPointUrl("SetAutoRecoveryMode")]
        internal OperationMessage SetAutoRecoveryMode(JToken enabled) => Update(() => m_AutoRecovery = enabled.Value<bool>(), () => $"Auto recovery mode is {(m_AutoRecovery ? "on" : "off")}.");

        [ServiceEndPointUrl("StartCollecting")]
        internal OperationMessage StartCollecting(JToken _) => Update(() => m_Collecting = true, () => "Collecting started.");

        [ServiceEndPointUrl("StopCollecting")]
        internal OperationMessage StopCollecting(JToken _) => Update(() => m_Collecting = false, () => "Collecting stopped.");

        [ServiceEndPointUrl("SendDhcOpenSensor")]
        internal OperationMessage SendDhcOpenSensor(JToken _) => SendDhc("open_sensor");

        [ServiceEndPointUrl("SendDhcByID")]
        internal OperationMessage SendDhcById(JToken id) => SendDhc("id " + id);

        [ServiceEndPointUrl("SendDhc")]
        internal OperationMessage SendDhc(JToken command) => SendDhc(command.ToString());

        [ServiceEndPointUrl("SetLogPrefix")]
        internal OperationMessage SetLogPrefix(JToken prefix) => Update(() => m_LogPrefix = prefix.ToString(), () => $"Log prefix is {m_LogPrefix}.");

        /// <summary>
        /// No depth camera is attached to this machine.
        /// </summary>
        [ServiceEndPointUrl("IsRealsenseExist")]
        internal OperationMessage IsRealsenseExist(JToken _) => new() { Result = false, Message = "No RealSense camera found." };

        [ServiceEndPointUrl("IsWifiSensingActive")]
        internal OperationMessage IsWifiSensingActive(JToken _)
        {
            lock (m_Lock)
            {
                return new OperationMessage { Result = m_Collecting, Message = m_Collecting ? "Wi-Fi sensing is active." : "Wi-Fi sensing is not active." };
            }
        }

        private OperationMessage SendDhc(string command)
        {
            return Update(() => m_SentDhcs.Add(command), () => $"DHC {command} sent ({m_SentDhcs.Count} so far).");
        }

        private OperationMessage Update(System.Action change, System.Func<string> describe)
        {
            lock (m_Lock)
            {
                change();
                return new OperationMessage { Result = true, Message = describe() };
            }
        }
    }
}
