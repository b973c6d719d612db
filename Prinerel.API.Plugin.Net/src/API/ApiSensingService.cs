/*
 * Exposes sensing-related endpoints under the ApiSensingService binding, and each one forwards a
 * single command to the service resolved as "SensingService". Every public endpoint is a thin
 * wrapper around SendSensingServiceCommand. That helper resolves the proxy with a 5 s timeout,
 * calls the named remote endpoint with a 60 s timeout, and maps the OperationMessage reply into an
 * OperationReturnDataGeneric<string>. Some wrappers rename the command or fix its payload, so one
 * remote endpoint can serve two public ones. The only state is the service context set by
 * OnServiceBind, which must happen before any endpoint is called.
 */
using Etw.Core.Api.DataCollector.Factory;
using System;
using Prinerel.Data.Message;
using Prinerel.Data.Message.Generic;
using Prinerel.Data.Sensing;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;
using WtfPlugin.Net.Api.Service.Proxy.Data;
using WtfPlugin.Net.Api.Service.Proxy;
using WtfPlugin.Net.Api.Service.Provider.Configuration;

namespace Prinerel.API.Plugin.Net.API
{
    [ServiceBinding("ApiSensingService")]
    internal class ApiSensingService : IWtfService
    {
        private IServiceContext m_ServiceContext = null;

        /// <summary>
        /// Chains to the private constructor with a Lazy wrapper, so DataCollectorFactory.CreateNew
        /// does not run during construction; it would run only when Value is first read.
        /// </summary>
        internal ApiSensingService() : this(
            new Lazy<IDataCollectorFactory>(DataCollectorFactory.CreateNew))
        {
        }

        private ApiSensingService(Lazy<IDataCollectorFactory> dataCollectorFactory)
        {
        }

        public void Dispose()
        {
        }

        public void OnServiceBind(IServiceContext serviceContext)
        {
            this.m_ServiceContext = serviceContext;
        }

        /// <summary>
        /// The tag object is sent unchanged as the request body, so T is TestTagData for this call.
        /// </summary>
        [ServiceEndPointUrl("SetTestTagToSensingLog")]
        internal OperationReturnDataGeneric<string> SetTestTagToSensingLog(TestTagData tag)
        {
            return this.SendSensingServiceCommand("SetTestTagToSensingLog", tag);
        }

        /// <summary>
        /// This endpoint and DisableAutoRecoveryMode both call the same remote SetAutoRecoveryMode
        /// command; only the bool payload differs, true here and false there.
        /// </summary>
        [ServiceEndPointUrl("EnableAutoRecoveryMode")]
        internal OperationReturnDataGeneric<string> EnableAutoRecoveryMode()
        {
            return this.SendSensingServiceCommand("SetAutoRecoveryMode", true);
        }

        [ServiceEndPointUrl("DisableAutoRecoveryMode")]
        internal OperationReturnDataGeneric<string> DisableAutoRecoveryMode()
        {
            return this.SendSensingServiceCommand("SetAutoRecoveryMode", false);
        }

        /// <summary>
        /// The public name StartRecording maps to the remote StartCollecting command with no
        /// payload. The explicit &lt;string&gt; type argument is needed because a bare null gives
        /// the compiler no way to infer T.
        /// </summary>
        [ServiceEndPointUrl("StartRecording")]
        internal OperationReturnDataGeneric<string> StartRecording()
        {
            return this.SendSensingServiceCommand<string>("StartCollecting", null);
        }

        /// <summary>
        /// StopRecording maps to the remote StopCollecting command and needs the same explicit type
        /// argument.
        /// </summary>
        [ServiceEndPointUrl("StopRecording")]
        internal OperationReturnDataGeneric<string> StopRecording()
        {
            return this.SendSensingServiceCommand<string>("StopCollecting", null);
        }

        [ServiceEndPointUrl("SendDhcOpenSensor")]
        internal OperationReturnDataGeneric<string> SendDhcOpenSensor()
        {
            // Casting with null as string fixes T to string, which has the same effect as the
            // explicit type argument used in StartRecording.
            return this.SendSensingServiceCommand("SendDhcOpenSensor", null as string);
        }

        [ServiceEndPointUrl("SendDhcByID")]
        internal OperationReturnDataGeneric<string> SendDhcByID(string id)
        {
            return this.SendSensingServiceCommand("SendDhcByID", id);
        }

        [ServiceEndPointUrl("SetLogPrefix")]
        internal OperationReturnDataGeneric<string> SetLogPrefix(string data)
        {
            return this.SendSensingServiceCommand("SetLogPrefix", data);
        }

        /// <summary>
        /// This query is sent with a fixed true payload. The answer comes back only as the remote
        /// Result and Message text, with no separate bool field.
        /// </summary>
        [ServiceEndPointUrl("IsRealsenseExist")]
        internal OperationReturnDataGeneric<string> IsRealsenseExist()
        {
            return this.SendSensingServiceCommand("IsRealsenseExist", true);
        }

        [ServiceEndPointUrl("IsWifiSensingActive")]
        internal OperationReturnDataGeneric<string> IsWifiSensingActive()
        {
            return this.SendSensingServiceCommand("IsWifiSensingActive", true);
        }

        [ServiceEndPointUrl("SendDhc")]
        internal OperationReturnDataGeneric<string> SendDhc(string data)
        {
            return this.SendSensingServiceCommand("SendDhc", data);
        }

        /// <summary>
        /// endPointUrl is used directly as the remote endpoint name, and data is sent as the
        /// request body of type T. Whatever T is, the reply is always read as an OperationMessage.
        /// </summary>
        private OperationReturnDataGeneric<string> SendSensingServiceCommand<T>(string endPointUrl, T data)
        {
            OperationReturnDataGeneric<string> operationReturnData = new OperationReturnDataGeneric<string>();
            // resolving sensing service
            ServiceProviderConfiguration configuration = new ServiceProviderConfiguration()
            {
                ServiceName = "SensingService",
                ServiceResolveTimeOut = TimeSpan.FromSeconds(5)
            };
            IWtfServiceProxy sensingService = this.m_ServiceContext.ServiceProvider.GetService(ref configuration);
            if (null == sensingService)
            {
                this.m_ServiceContext.Logger.Error($"SendSensingServiceCommand Error resolving service {configuration.ServiceName}", (int)LoggerMessageComponent.WI_FI_COMPONENT);
                operationReturnData.Message = "SensingService service is offline";
                return operationReturnData;
            }

            var callData = new CallData()
            {
                EndPointUrl = endPointUrl,
                CallTimeOut = TimeSpan.FromSeconds(60)
            };
            var receivedData = sensingService.Call<OperationMessage, T>(callData, data);
            if (null == receivedData) return new OperationReturnDataGeneric<string>() { Message = "receivedData is null.", Result = false, Data = string.Empty };
            // The remote error text is both logged and copied into Message, while Result and Data
            // keep the values of the freshly constructed object.
            if (receivedData.HasError) { this.m_ServiceContext.Logger.Error(receivedData.ErrorMessage, (int)LoggerMessageComponent.WI_FI_COMPONENT); operationReturnData.Message = receivedData.ErrorMessage; return operationReturnData; }
            // On success, the remote Message fills both Message and Data, and Result is copied
            // from the remote reply.
            return new OperationReturnDataGeneric<string>() { Message = receivedData.Data.Message, Result = receivedData.Data.Result, Data = receivedData.Data.Message };
        }
    }
}
