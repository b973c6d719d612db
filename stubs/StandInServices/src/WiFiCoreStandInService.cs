// Stand-in for the Wi-Fi core service ("wificore") of the device's driver host: an assert or a
// dump collects a debug data folder under the gateway's upload folder and announces it on
// debug_folder_created, as the driver host does.
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;
using Prinerel.Data.Message;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;
using WtfPlugin.Net.Api.Service.Events.Publisher.Data;
using WtfPlugin.Net.Api.Service.Provider.Configuration;

namespace StandIn.Services
{
    [ServiceBinding("wificore")]
    internal class WiFiCoreStandInService : IWtfService
    {
        /// <summary>
        /// Event codes in the folder names: firmware assert (NMI) and driver assert.
        /// </summary>
        private const string FwAssertCode = "5002";
        private const string DriverAssertCode = "5010";
        private const string DumpCode = "0";

        private IServiceContext m_ServiceContext;
        private string m_UploadFolder;
        private int m_Collected;

        public void OnServiceBind(IServiceContext serviceContext)
        {
            m_ServiceContext = serviceContext;
            var configuration = new ServiceProviderConfiguration { ServiceName = "gtw", ServiceResolveTimeOut = TimeSpan.FromSeconds(5) };
            var reply = serviceContext.ServiceProvider.GetService(ref configuration)?.Call<JObject, string>("upload_folder", string.Empty);
            m_UploadFolder = (string)reply?.Data?["upload_folder"] ?? Path.Combine(AppContext.BaseDirectory, "upload");
        }

        public void Dispose()
        {
        }

        [ServiceEndPointUrl("get_upload_dir")]
        internal string GetUploadDir()
        {
            Directory.CreateDirectory(m_UploadFolder);
            return m_UploadFolder;
        }

        [ServiceEndPointUrl("trigger_nmi")]
        internal OperationMessage TriggerNmi(string _) => CollectDebugData(FwAssertCode, "nmi");

        [ServiceEndPointUrl("trigger_driver_assert")]
        internal OperationMessage TriggerDriverAssert(string _) => CollectDebugData(DriverAssertCode, "driver-assert");

        [ServiceEndPointUrl("dump")]
        internal OperationMessage Dump(string _) => CollectDebugData(DumpCode, "dump");

        /// <summary>
        /// Makes wificore_dd-MM-yyyy_HH_mm_ss_code_reasonN under the upload folder and publishes
        /// its name.
        /// </summary>
        private OperationMessage CollectDebugData(string code, string reason)
        {
            var folderName = $"wificore_{DateTime.Now:dd-MM-yyyy_HH_mm_ss}_{code}_{reason}{Interlocked.Increment(ref m_Collected)}";
            var folder = Directory.CreateDirectory(Path.Combine(m_UploadFolder, folderName));
            File.WriteAllText(Path.Combine(folder.FullName, "reason.txt"), $"{reason} {code}{Environment.NewLine}");

            m_ServiceContext.Publisher.PublishEvent(new PublishEventData<string> { EventChannelName = "debug_folder_created", Data = folderName });
            return new OperationMessage { Result = true, Message = folder.FullName };
        }
    }
}
