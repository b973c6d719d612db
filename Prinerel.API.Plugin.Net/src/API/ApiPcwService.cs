/*
 * Exposes PCW counter operations as endpoints of the ApiPcwService binding. Each endpoint forwards
 * its request to a backing service and turns the reply into an OperationReturnDataGeneric. The
 * real-time methods (start, stop, stop-all, count and fetch samples) go to the service resolved as
 * "pcwrtservice", while StartSession, StopSession and Sample go to "pcwservice". Every endpoint
 * repeats the same three steps: resolve the proxy by name with a 5 s resolve timeout, call one
 * fixed snake_case remote endpoint with a 30 s or 60 s call timeout, then map the result. Apart
 * from the context stored by OnServiceBind, which must run before any endpoint is used, no state
 * is kept between calls.
 */
using System;
using System.Collections.Generic;
using PRINEREL.PcwData.Net.Configuration;
using PRINEREL.PcwData.Net.Data;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;
using WtfPlugin.Net.Api.Service.Proxy.Data;
using WtfPlugin.Net.Api.Service.Proxy;
using WtfPlugin.Net.Api.Service.Provider.Configuration;
using Prinerel.Data.Message;
using Prinerel.Data.Message.Generic;

namespace Prinerel.API.Plugin.Net.API
{
    /// <summary>
    /// The public endpoint names declared with ServiceEndPointUrl are PascalCase, while each method
    /// forwards to a differently spelled snake_case remote endpoint; for example, StartRTSession
    /// calls start_rt_session and GetRTSamples calls get_samples_rt.
    /// </summary>
    [ServiceBinding("ApiPcwService")]
    internal class ApiPcwService : IWtfService
    {
        /// <summary>
        /// Only OnServiceBind sets this field. Every endpoint reads it for both the service
        /// provider and the logger, so invoking an endpoint before binding throws a
        /// NullReferenceException.
        /// </summary>
        private IServiceContext m_ServiceContext = null;

        /// <summary>
        /// Keeps the context that is passed in; it is this class's only route to a provider that
        /// can resolve pcwrtservice and pcwservice.
        /// </summary>
        public void OnServiceBind(IServiceContext serviceContext)
        {
            this.m_ServiceContext = serviceContext;
        }

        /// <summary>
        /// There is nothing to release, because proxies are resolved inside each call and never
        /// kept in fields.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Starts a real-time session on pcwrtservice and sends the counter configuration list
        /// unchanged as the request body. On a remote error, the error text is copied into Message
        /// as well as being logged.
        /// </summary>
        [ServiceEndPointUrl("StartRTSession")]
        internal OperationReturnDataGeneric<string> StartRTSession(List<CounterConfigData> config)
        {
            this.m_ServiceContext.Logger.Info($"StartRTSession", (int)LoggerMessageComponent.WI_FI_COMPONENT);
            // This object is returned as-is on the resolve-failure and remote-error paths, with
            // only Message filled in.
            OperationReturnDataGeneric<string> operationReturnData = new OperationReturnDataGeneric<string>();
            // resolving PCW prinerel service
            ServiceProviderConfiguration configuration = new ServiceProviderConfiguration()
            {
                ServiceName = "pcwrtservice",
                ServiceResolveTimeOut = TimeSpan.FromSeconds(5)
            };
            // GetService takes the configuration by ref, and the service name in the log line
            // below is read back from that same object after the call. A null proxy is reported to
            // the caller as the service being offline.
            IWtfServiceProxy pcwService = this.m_ServiceContext.ServiceProvider.GetService(ref configuration);
            if (null == pcwService)
            {
                // The failure is logged under the Wi-Fi logger component, and so is every other
                // message in this class.
                this.m_ServiceContext.Logger.Error($"Start Session, Error resolving service {configuration.ServiceName}", (int)LoggerMessageComponent.WI_FI_COMPONENT);
                operationReturnData.Message = "PCW RT service is offline";
                return operationReturnData;
            }

            // The 30 s call timeout applies to the remote operation itself and is separate from
            // the 5 s resolve timeout above.
            var callData = new CallData()
            {
                EndPointUrl = "start_rt_session",
                CallTimeOut = TimeSpan.FromSeconds(30)
            };
            // The request type is List<CounterConfigData> and the reply is read as an
            // OperationMessage; receivedData wraps that reply together with HasError and
            // ErrorMessage.
            var receivedData = pcwService.Call<OperationMessage, List<CounterConfigData>>(callData, config);
            // When the wrapper is null, the failure is built explicitly: Result is false and Data
            // is an empty string instead of null.
            if (null == receivedData) return new OperationReturnDataGeneric<string>() { Message = "receivedData is null.", Result = false, Data = string.Empty };
            if (receivedData.HasError) { this.m_ServiceContext.Logger.Error(receivedData.ErrorMessage, (int)LoggerMessageComponent.WI_FI_COMPONENT); operationReturnData.Message = receivedData.ErrorMessage; return operationReturnData; }
            // On success, the remote OperationMessage.Message is copied into both Message and
            // Data, and Result mirrors the remote Result. A remote that answers with Result false
            // therefore still arrives through this normal return, not through the error branch.
            return new OperationReturnDataGeneric<string>() { Message = receivedData.Data.Message, Result = receivedData.Data.Result, Data = receivedData.Data.Message };
        }

        /// <summary>
        /// Stops the real-time session identified by sessionData on pcwrtservice, using the same
        /// resolve, call and map steps as StartRTSession.
        /// </summary>
        [ServiceEndPointUrl("StopRTSession")]
        internal OperationReturnDataGeneric<string> StopRTSession(SessionData sessionData)
        {
            OperationReturnDataGeneric<string> operationReturnData = new OperationReturnDataGeneric<string>();
            // resolving PCW RT service
            ServiceProviderConfiguration configuration = new ServiceProviderConfiguration()
            {
                ServiceName = "pcwrtservice",
                ServiceResolveTimeOut = TimeSpan.FromSeconds(5)
            };
            // Each endpoint resolves a fresh proxy, so the service coming back online between
            // calls needs no extra handling.
            IWtfServiceProxy pcwService = this.m_ServiceContext.ServiceProvider.GetService(ref configuration);
            if (null == pcwService)
            {
                this.m_ServiceContext.Logger.Error($" Error resolving service {configuration.ServiceName}", (int)LoggerMessageComponent.WI_FI_COMPONENT);
                operationReturnData.Message = "PCW RT service is offline";
                return operationReturnData;
            }

            var callData = new CallData()
            {
                EndPointUrl = "stop_rt_session",
                CallTimeOut = TimeSpan.FromSeconds(30)
            };
            // sessionData is passed through unchanged as the request body of type SessionData.
            var receivedData = pcwService.Call<OperationMessage, SessionData>(callData, sessionData);
            if (null == receivedData) return new OperationReturnDataGeneric<string>() { Message = "receivedData is null.", Result = false, Data = string.Empty };
            // Here the remote error text goes only to the log; the caller receives the
            // default-constructed result with no Message set.
            if (receivedData.HasError) { this.m_ServiceContext.Logger.Error(receivedData.ErrorMessage, (int)LoggerMessageComponent.WI_FI_COMPONENT); return operationReturnData; }
            return new OperationReturnDataGeneric<string>() { Message = receivedData.Data.Message, Result = receivedData.Data.Result, Data = receivedData.Data.Message };
        }

        /// <summary>
        /// Asks pcwrtservice to stop every real-time session in one call, without naming any
        /// session.
        /// </summary>
        [ServiceEndPointUrl("StopAllRTSessions")]
        internal OperationReturnDataGeneric<string> StopAllRTSessions()
        {
            OperationReturnDataGeneric<string> operationReturnData = new OperationReturnDataGeneric<string>();
            // resolving PCW RT service
            ServiceProviderConfiguration configuration = new ServiceProviderConfiguration()
            {
                ServiceName = "pcwrtservice",
                ServiceResolveTimeOut = TimeSpan.FromSeconds(5)
            };
            IWtfServiceProxy pcwService = this.m_ServiceContext.ServiceProvider.GetService(ref configuration);
            if (null == pcwService)
            {
                this.m_ServiceContext.Logger.Error($" Error resolving service {configuration.ServiceName}", (int)LoggerMessageComponent.WI_FI_COMPONENT);
                operationReturnData.Message = "PCW RT service is offline";
                return operationReturnData;
            }

            var callData = new CallData()
            {
                EndPointUrl = "stop_all_rt_sessions",
                CallTimeOut = TimeSpan.FromSeconds(30)
            };
            // The remote endpoint takes no input, so string.Empty is sent only because Call needs
            // a request value of its second type parameter.
            var receivedData = pcwService.Call<OperationMessage, string>(callData, string.Empty);
            if (null == receivedData) return new OperationReturnDataGeneric<string>() { Message = "receivedData is null.", Result = false, Data = string.Empty };
            // As in StopRTSession, the error text is logged but not copied into the returned
            // object.
            if (receivedData.HasError) { this.m_ServiceContext.Logger.Error(receivedData.ErrorMessage, (int)LoggerMessageComponent.WI_FI_COMPONENT); return operationReturnData; }
            return new OperationReturnDataGeneric<string>() { Message = receivedData.Data.Message, Result = receivedData.Data.Result, Data = receivedData.Data.Message };
        }

        /// <summary>
        /// Asks pcwrtservice for its real-time session count. The return type is string and there
        /// is no numeric field, so the reply comes back only as the remote Message text, placed in
        /// both Message and Data.
        /// </summary>
        [ServiceEndPointUrl("CountRTSessions")]
        internal OperationReturnDataGeneric<string> CountRTSessions()
        {
            OperationReturnDataGeneric<string> operationReturnData = new OperationReturnDataGeneric<string>();
            // resolving PCW RT service
            ServiceProviderConfiguration configuration = new ServiceProviderConfiguration()
            {
                ServiceName = "pcwrtservice",
                ServiceResolveTimeOut = TimeSpan.FromSeconds(5)
            };
            IWtfServiceProxy pcwService = this.m_ServiceContext.ServiceProvider.GetService(ref configuration);
            if (null == pcwService)
            {
                this.m_ServiceContext.Logger.Error($" Error resolving service {configuration.ServiceName}", (int)LoggerMessageComponent.WI_FI_COMPONENT);
                operationReturnData.Message = "PCW RT service is offline";
                return operationReturnData;
            }

            var callData = new CallData()
            {
                EndPointUrl = "count_rt_sessions",
                CallTimeOut = TimeSpan.FromSeconds(30)
            };
            // Like StopAllRTSessions, this call sends string.Empty as a placeholder request body.
            var receivedData = pcwService.Call<OperationMessage, string>(callData, string.Empty);
            if (null == receivedData) return new OperationReturnDataGeneric<string>() { Message = "receivedData is null.", Result = false, Data = string.Empty };
            if (receivedData.HasError) { this.m_ServiceContext.Logger.Error(receivedData.ErrorMessage, (int)LoggerMessageComponent.WI_FI_COMPONENT); return operationReturnData; }
            return new OperationReturnDataGeneric<string>() { Message = receivedData.Data.Message, Result = receivedData.Data.Result, Data = receivedData.Data.Message };
        }

        /// <summary>
        /// Fetches real-time samples for the session in sessionData. Unlike the other real-time
        /// calls, the remote replies directly with IEnumerable&lt;CounterValue[]&gt; rather than an
        /// OperationMessage.
        /// </summary>
        [ServiceEndPointUrl("GetRTSamples")]
        internal OperationReturnDataGeneric<IEnumerable<CounterValue[]>> GetRTSamples(SessionData sessionData)
        {
            OperationReturnDataGeneric<IEnumerable<CounterValue[]>> operationReturnData = new OperationReturnDataGeneric<IEnumerable<CounterValue[]>>();
            // resolving PCW RT service
            ServiceProviderConfiguration configuration = new ServiceProviderConfiguration()
            {
                ServiceName = "pcwrtservice",
                ServiceResolveTimeOut = TimeSpan.FromSeconds(5)
            };
            // The service name and the 5 s resolve timeout match the other real-time endpoints, so
            // all of them resolve the same backing service.
            IWtfServiceProxy pcwService = this.m_ServiceContext.ServiceProvider.GetService(ref configuration);
            if (null == pcwService)
            {
                this.m_ServiceContext.Logger.Error($"SetPreset Error resolving service {configuration.ServiceName}", (int)LoggerMessageComponent.WI_FI_COMPONENT);
                operationReturnData.Message = "PCW RT service is offline";
                return operationReturnData;
            }

            // This call is given 60 s rather than 30 s, in line with the other data-returning
            // call, Sample.
            var callData = new CallData()
            {
                EndPointUrl = "get_samples_rt",
                CallTimeOut = TimeSpan.FromSeconds(60)
            };
            // The received sequence is handed to the caller unchanged. Because no OperationMessage
            // is involved, there is no remote Result or Message to copy.
            var receivedData = pcwService.Call<IEnumerable<CounterValue[]>, SessionData>(callData, sessionData);
            // When the wrapper is null, Data is set to an empty list rather than null, so callers
            // can still enumerate it.
            if (null == receivedData) return new OperationReturnDataGeneric<IEnumerable<CounterValue[]>>() { Message = "receivedData is null.", Result = false, Data = new List<CounterValue[]>() };
            if (receivedData.HasError) 
            {
                this.m_ServiceContext.Logger.Error(receivedData.ErrorMessage, (int)LoggerMessageComponent.WI_FI_COMPONENT); 
                return operationReturnData; 
            }

            // Success is decided locally: whenever the call returns without an error, Result is
            // set to true and Message to "Success", even if the sequence is empty.
            return new OperationReturnDataGeneric<IEnumerable<CounterValue[]>>()
            { Message = "Success", Result = true, Data = receivedData.Data };
        }

        /// <summary>
        /// Starts a session on pcwservice, not pcwrtservice, with a single CountersConfiguration.
        /// Like StartRTSession, it also copies remote error text into Message.
        /// </summary>
        [ServiceEndPointUrl("StartSession")]
        internal OperationReturnDataGeneric<string> StartSession(CountersConfiguration config)
        {
            // The configuration is interpolated into the log line, so what gets logged is whatever
            // CountersConfiguration's ToString produces.
            this.m_ServiceContext.Logger.Info($"Pcw StartSession:  {config}", (int)LoggerMessageComponent.WI_FI_COMPONENT);
            OperationReturnDataGeneric<string> operationReturnData = new OperationReturnDataGeneric<string>();
            // resolving PCW service
            ServiceProviderConfiguration configuration = new ServiceProviderConfiguration()
            {
                ServiceName = "pcwservice",
                ServiceResolveTimeOut = TimeSpan.FromSeconds(5)
            };
            IWtfServiceProxy pcwService = this.m_ServiceContext.ServiceProvider.GetService(ref configuration);
            if (null == pcwService)
            {
                this.m_ServiceContext.Logger.Error($"Start Session, Error resolving service {configuration.ServiceName}", (int)LoggerMessageComponent.WI_FI_COMPONENT);
                operationReturnData.Message = "PCW service is offline";
                return operationReturnData;
            }

            var callData = new CallData()
            {
                EndPointUrl = "start_session",
                CallTimeOut = TimeSpan.FromSeconds(30)
            };
            // The request body is the CountersConfiguration itself, and the reply is read as an
            // OperationMessage.
            var receivedData = pcwService.Call<OperationMessage, CountersConfiguration>(callData, config);
            if (null == receivedData) return new OperationReturnDataGeneric<string>() { Message = "receivedData is null.", Result = false, Data = string.Empty };
            if (receivedData.HasError) 
            { 
                this.m_ServiceContext.Logger.Error(receivedData.ErrorMessage, (int)LoggerMessageComponent.WI_FI_COMPONENT); 
                operationReturnData.Message = receivedData.ErrorMessage; 
                return operationReturnData; 
            }
            return new OperationReturnDataGeneric<string>() { Message = receivedData.Data.Message, Result = receivedData.Data.Result, Data = receivedData.Data.Message };
        }

        /// <summary>
        /// Stops the pcwservice session. It takes no argument and sends string.Empty, unlike
        /// StopRTSession, which names a session.
        /// </summary>
        [ServiceEndPointUrl("StopSession")]
        internal OperationReturnDataGeneric<string> StopSession()
        {
            OperationReturnDataGeneric<string> operationReturnData = new OperationReturnDataGeneric<string>();
            // resolving PCW service
            ServiceProviderConfiguration configuration = new ServiceProviderConfiguration()
            {
                ServiceName = "pcwservice",
                ServiceResolveTimeOut = TimeSpan.FromSeconds(5)
            };
            IWtfServiceProxy pcwService = this.m_ServiceContext.ServiceProvider.GetService(ref configuration);
            if (null == pcwService)
            {
                this.m_ServiceContext.Logger.Error($"SetPreset Error resolving service {configuration.ServiceName}", (int)LoggerMessageComponent.WI_FI_COMPONENT);
                operationReturnData.Message = "PCW service is offline";
                return operationReturnData;
            }

            var callData = new CallData()
            {
                EndPointUrl = "stop_session",
                CallTimeOut = TimeSpan.FromSeconds(30)
            };
            var receivedData = pcwService.Call<OperationMessage, string>(callData, string.Empty);
            if (null == receivedData) return new OperationReturnDataGeneric<string>() { Message = "receivedData is null.", Result = false, Data = string.Empty };
            // On a remote error, only the log receives the text; the returned object keeps its
            // default values.
            if (receivedData.HasError) { this.m_ServiceContext.Logger.Error(receivedData.ErrorMessage, (int)LoggerMessageComponent.WI_FI_COMPONENT);  return operationReturnData;}
            return new OperationReturnDataGeneric<string>() { Message = receivedData.Data.Message, Result = receivedData.Data.Result, Data = receivedData.Data.Message };
        }

        /// <summary>
        /// Requests sample data from pcwservice. The remote returns a flat
        /// IEnumerable&lt;CounterValue&gt; rather than a sequence of arrays, and the call has a 60
        /// s timeout.
        /// </summary>
        [ServiceEndPointUrl("Sample")]
        internal OperationReturnDataGeneric<IEnumerable<CounterValue>> Sample()
        {
            OperationReturnDataGeneric<IEnumerable<CounterValue>> operationReturnData = new OperationReturnDataGeneric<IEnumerable<CounterValue>>();
            // resolving PCW service
            ServiceProviderConfiguration configuration = new ServiceProviderConfiguration()
            {
                ServiceName = "pcwservice",
                ServiceResolveTimeOut = TimeSpan.FromSeconds(5)
            };
            IWtfServiceProxy pcwService = this.m_ServiceContext.ServiceProvider.GetService(ref configuration);
            if (null == pcwService)
            {
                this.m_ServiceContext.Logger.Error($"SetPreset Error resolving service {configuration.ServiceName}", (int)LoggerMessageComponent.WI_FI_COMPONENT);
                operationReturnData.Message = "PCW service is offline";
                return operationReturnData;
            }

            var callData = new CallData()
            {
                EndPointUrl = "sample",
                CallTimeOut = TimeSpan.FromSeconds(60)
            };
            // The request body is only a string.Empty placeholder, because this endpoint takes no
            // input.
            var receivedData = pcwService.Call<IEnumerable<CounterValue>, string>(callData, string.Empty);
            // When the wrapper is null, Data becomes an empty list, mirroring GetRTSamples.
            if (null == receivedData) return new OperationReturnDataGeneric<IEnumerable<CounterValue>>() { Message = "receivedData is null.", Result = false, Data = new List<CounterValue>()};
            if (receivedData.HasError) 
            {
                this.m_ServiceContext.Logger.Error(receivedData.ErrorMessage, (int)LoggerMessageComponent.WI_FI_COMPONENT);
                return operationReturnData;
            }

            // As in GetRTSamples, Result true and Message "Success" are set whenever no error was
            // reported, whatever the sequence contains.
            return new OperationReturnDataGeneric<IEnumerable<CounterValue>>()
            { Message = "Success", Result = true, Data = receivedData.Data };
        }
    }
}
