/*
 * Exposes two endpoints that ask the wificore service to trigger an assert, and lets only one
 * assert be outstanding at a time by using an auto-reset event as a gate. A request first takes
 * the gate, waiting up to the configured time (60 seconds by default). It then resolves the
 * service and calls the endpoint. A successful call leaves the gate closed until a
 * "debug_folder_created" message carries a listed event code. If resolving or calling fails, the
 * gate is reopened at once. OnServiceBind must run before either endpoint or the folder handler
 * uses the context.
 */
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;
using WtfPlugin.Net.Api.Service.Proxy;
using WtfPlugin.Net.Api.Service.Proxy.Data;
using WtfPlugin.Net.Api.Service.Provider.Configuration;
using WtfPlugin.Net.Api.Service.Events.Subscriber.Attributes;

using Prinerel.Data.Message;

namespace Prinerel.API.Plugin.Net.API
{
    [ServiceBinding("ApiAssertService")]
    internal class ApiAssertService : IWtfService, IDisposable
    {
        /// <summary>
        /// Matches runs of letters, digits and hyphens that end in an underscore; for
        /// "a_b_c_d_e_5002_x" the sixth match is "5002_".
        /// </summary>
        private static readonly Regex debugDataFolderRegex = new Regex(@"[a-zA-Z0-9-]+_");

        private readonly AutoResetEvent m_AssertCompletedEvent;

        /// <summary>
        /// How long a new request waits for the previous assert to be released before reporting a
        /// timeout.
        /// </summary>
        private TimeSpan m_AssertWaitTime;

        internal ApiAssertService() : this(TimeSpan.FromSeconds(60))
        {
        }

        private IServiceContext m_ServiceContext = null;

        /// <summary>
        /// Event codes that mark an assert as finished; they are compared with the sixth
        /// folder-name segment once its underscore is trimmed.
        /// </summary>
        private readonly List<string> assertCodes = new List<string>
        {
            "5002",
            "5010",
        };

        internal ApiAssertService(TimeSpan assertWaitTime)
        {
            // Starts signaled so the first request passes without waiting.
            this.m_AssertCompletedEvent = new AutoResetEvent(true);
            this.m_AssertWaitTime = assertWaitTime;
        }

        public void OnServiceBind(IServiceContext serviceContext) => this.m_ServiceContext = serviceContext;

        public void Dispose() => this.m_AssertCompletedEvent.Dispose();

        [ServiceEndPointUrl("TriggerFwAssert")]
        internal async Task<OperationMessage> TriggerFwAssert()
        {
            return await this.TriggerAssert("wificore", "trigger_nmi");
        }

        [ServiceEndPointUrl("TriggerDriverAssert")]
        internal async Task<OperationMessage> TriggerDriverAssert()
        {
            return await this.TriggerAssert("wificore", "trigger_driver_assert");
        }

        /// <summary>
        /// Runs on the thread pool and always completes with an OperationMessage rather than
        /// throwing for these failures. Result is false on a timeout, a wait error, an unresolved
        /// service or a failed call.
        /// </summary>
        private Task<OperationMessage> TriggerAssert(string serviceName, string endPointUrl)
        {
            OperationMessage res = new OperationMessage();
            return Task.Run(() =>
            {
                try
                {
                    // A successful WaitOne consumes the signal, so later callers block until Set.
                    // On a timeout the gate is left untouched.
                    if (!this.m_AssertCompletedEvent.WaitOne(this.m_AssertWaitTime))
                    {
                        this.m_ServiceContext.Logger.Error($"{endPointUrl} Assert operation timed out.");

                        res.Result = false;
                        res.Message = $"{endPointUrl} Assert operation timed out.";
                        return res;
                    }
                }
                catch (Exception e)
                {
                    this.m_ServiceContext.Logger.Error(e);

                    res.Result = false;
                    res.Message = $"m_AssertCompletedEvent error: {e.Message}.";
                    return res;    
                }

                // Service resolution gives up after 5 seconds, and a failure yields a null proxy.
                ServiceProviderConfiguration spc = new ServiceProviderConfiguration()
                {
                    ServiceName = serviceName,
                    ServiceResolveTimeOut = TimeSpan.FromSeconds(5)
                };
                IWtfServiceProxy serviceProxy = this.m_ServiceContext.ServiceProvider.GetService(ref spc);
                if (serviceProxy == null)
                {
                    this.m_ServiceContext.Logger.Error($"Error resolving service {spc.ServiceName}");

                    res.Result = false;
                    res.Message = "wificore service is offline";
                    // No debug folder will come for an assert that was never sent.
                    this.m_AssertCompletedEvent.Set();
                    return res;
                }

                // Call the endpoint
                var callData = new CallData()
                {
                    EndPointUrl = endPointUrl,
                    CallTimeOut = TimeSpan.FromSeconds(30)
                };
                // The endpoint takes an empty string as its argument and has a 30 second call
                // timeout.
                var endPointReturnData = serviceProxy.Call<OperationMessage, string>(callData, String.Empty);
                if (endPointReturnData.HasError)
                {
                    this.m_ServiceContext.Logger.Error(endPointReturnData.ErrorMessage);

                    res.Result = false;
                    res.Message = endPointReturnData.ErrorMessage;
                    // A failed call reopens the gate, as in the offline case, so the next request
                    // does not wait out the full timeout.
                    this.m_AssertCompletedEvent.Set();
                    return res;
                }

                // The gate stays closed here and reopens only through
                // OnDebugDataDirectoryCollected; without a matching folder, the next request times
                // out.
                res.Result = true;
                res.Message = $"Successfully executed {endPointUrl}.";
                return res;
            });
        }

        [SubscribeChannel("debug_folder_created")]
        internal void OnDebugDataDirectoryCollected(string debugDataFolder)
        {
            if (String.IsNullOrEmpty(debugDataFolder))
                return;

            this.m_ServiceContext.Logger.Debug($"Assert API - Received new debug data folder: {debugDataFolder}.");

            MatchCollection matches = debugDataFolderRegex.Matches(debugDataFolder);

            // From debug folder we will receive event code
            if (matches.Count > 5)
            {
                Match match = matches[5];
                if (this.assertCodes.Contains(match.Value.Trim(new[] { '_' })))
                {
                    // Skips the release once the handle is closed, which happens after Dispose.
                    if(!this.m_AssertCompletedEvent.SafeWaitHandle.IsClosed)
                    {
                        this.m_ServiceContext.Logger.Debug($"release assert lock.");
                        // An auto-reset event holds at most one signal, so repeated matching
                        // folders still let only one waiting request through.
                        this.m_AssertCompletedEvent.Set();
                    }
                }
            }
        }

        [SubscribeChannel("another_day")]
        private void AnotherDay(JObject data = null)
        {
            // With the null-conditional, a call before OnServiceBind logs nothing instead of
            // throwing.
            this.m_ServiceContext?.Logger.Info("AnotherDay " + this.GetType().Name);
        }
    }
}
