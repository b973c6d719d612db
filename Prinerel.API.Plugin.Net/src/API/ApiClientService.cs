/*
 * Exposes three service endpoints that forward commands to other named services and wrap their
 * replies in a result envelope. Each endpoint uses the context saved by OnServiceBind to resolve
 * its target service, waiting up to one second. It then makes one proxy call and copies the reply
 * into an OperationReturnDataGeneric. OnServiceBind must run before any endpoint, because each
 * endpoint dereferences the saved context. On a resolve failure or an error reply, the endpoint
 * logs it and returns early with Result left false.
 */
using System;
using System.Linq;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Context;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Provider.Configuration;
using WtfPlugin.Net.Api.Service.Proxy;
using WtfPlugin.Net.Api.Service.Proxy.Data;

using Prinerel.API.Plugin.Net.Data;
using Prinerel.API.Plugin.Net.Data.Dump;

namespace Prinerel.API.Plugin.Net.API
{
    [ServiceBinding("ApiClientService")]
    internal class ApiClientService
        : IWtfService
    {
        #region Private Members
        /// <summary>
        /// Set only by OnServiceBind; null until then, so an endpoint called earlier would throw.
        /// </summary>
        private IServiceContext m_ServiceContext;
        #endregion

        public void Dispose()
        {
        }

        public void OnServiceBind(IServiceContext serviceContext)
        {
            this.m_ServiceContext = serviceContext;
        }

        /// <summary>
        /// Asks the "wificore" service, not "prinerel" like the other endpoints, to perform a dump and
        /// echoes its message back as both Message and Data.
        /// </summary>
        [ServiceEndPointUrl("Dump")]
        internal OperationReturnDataGeneric<string> Dump()
        {
            // Result defaults to false, so every early return below reports failure without
            // setting it.
            var returnData = new OperationReturnDataGeneric<string>();

            var serviceProviderConfiguration = new ServiceProviderConfiguration
            {
                ServiceName = "wificore",
                ServiceResolveTimeOut = TimeSpan.FromSeconds(1)
            };

            // The configuration is passed by ref, so the provider may update it. The target is the
            // "wificore" service.
            var serviceProxy = this.m_ServiceContext.ServiceProvider.GetService(ref serviceProviderConfiguration);
            if (serviceProxy == null)
            {
                this.m_ServiceContext.Logger.Error($"Dump Error resolving service {serviceProviderConfiguration.ServiceName}");

                // This is the same offline text the "prinerel" endpoints use.
                returnData.Message = "PRINEREL service is offline";
                return returnData;
            }

            // Sends an empty OperationReturnData as the request body for the "dump" command.
            var receivedData = serviceProxy.Call<OperationReturnData, OperationReturnData>("dump", new OperationReturnData());
            if (receivedData.HasError)
            {
                this.m_ServiceContext.Logger.Error(receivedData.ErrorMessage);

                returnData.Message = receivedData.ErrorMessage;
                return returnData;
            }

            // On success, the remote Message fills both Message and Data, so callers reading
            // either one get the same text.
            returnData.Result = receivedData.Data.Result;
            returnData.Message = receivedData.Data.Message;
            returnData.Data = receivedData.Data.Message;
            return returnData;

        }

        /// <summary>
        /// Asks the "prinerel" service for the contents of its output folder and returns the entry
        /// names.
        /// </summary>
        [ServiceEndPointUrl("GetCollectedDebugDataDirectories")]
        internal OperationReturnDataGeneric<System.Collections.Generic.IEnumerable<string>> GetCollectedDebugDataDirectories()
        {
            var returnData = new OperationReturnDataGeneric<System.Collections.Generic.IEnumerable<string>>();

            var serviceProviderConfiguration = new ServiceProviderConfiguration
            {
                ServiceName = "prinerel",
                ServiceResolveTimeOut = TimeSpan.FromSeconds(1)
            };

            var serviceProxy = this.m_ServiceContext.ServiceProvider.GetService(ref serviceProviderConfiguration);
            if (serviceProxy == null)
            {
                this.m_ServiceContext.Logger.Error($"GetCollectedDebugDataDirectories Error resolving service {serviceProviderConfiguration.ServiceName}");

                returnData.Message = "PRINEREL service is offline";
                return returnData;
            }

            // The reply is read as PathData, whose PathContent lists the folder entries.
            var receivedData = serviceProxy.Call<PathData, OperationReturnData>(
                "commands/get_output_folder", new OperationReturnData());

            if (receivedData.HasError)
            {
                this.m_ServiceContext.Logger.Error(receivedData.ErrorMessage);

                returnData.Message = receivedData.ErrorMessage;
                return returnData;
            }

            // A missing Data, a null PathContent or an empty one all count as success with an
            // empty list, not as an error.
            if (receivedData.Data?.PathContent == null || !receivedData.Data.PathContent.Any())
            {
                const string noDataMessage = "Debug output folder is empty.";

                this.m_ServiceContext.Logger.Info(noDataMessage);

                returnData.Result = true;
                returnData.Message = noDataMessage;
                
                // Returns an empty sequence rather than null, so callers can enumerate it without
                // a null check.
                returnData.Data = Enumerable.Empty<string>();
                return returnData;
            }

            returnData.Result = true;
            returnData.Message = "Successfully collected all debug data folders.";

            // Entries are not filtered on IsFolder, so files and folders both appear. For example,
            // [{Name "a", is_folder 1}, {Name "b.txt", is_folder 0}] gives ["a", "b.txt"]. The
            // projection is lazy and runs when the result is enumerated.
            returnData.Data = receivedData.Data.PathContent.Select(p => p.Name);
            return returnData;

        }

        /// <summary>
        /// Asks the "prinerel" service to clear all collected output and passes its own Result and
        /// Message through unchanged.
        /// </summary>
        [ServiceEndPointUrl("ClearCollectedDebugDataDirectories")]
        internal OperationReturnDataGeneric<string> ClearCollectedDebugDataDirectories()
        {
            var returnData = new OperationReturnDataGeneric<string>();

            var serviceProviderConfiguration = new ServiceProviderConfiguration
            {
                ServiceName = "prinerel",
                ServiceResolveTimeOut = TimeSpan.FromSeconds(1)
            };

            var serviceProxy = this.m_ServiceContext.ServiceProvider.GetService(ref serviceProviderConfiguration);
            if (serviceProxy == null)
            {
                this.m_ServiceContext.Logger.Error(
                        $"ClearCollectedDebugDataDirectories Error resolving service {serviceProviderConfiguration.ServiceName}");

                returnData.Message = "PRINEREL service is offline";
                return returnData;
            }

            // Sends an empty OperationReturnData as the body of the "commands/clear_all" command.
            var receivedData = serviceProxy.Call<OperationReturnData, OperationReturnData>("commands/clear_all", new OperationReturnData());
            if (receivedData.HasError)
            {
                this.m_ServiceContext.Logger.Error(receivedData.ErrorMessage);

                // Setting this explicitly matches the default false that the other error paths
                // rely on.
                returnData.Result = false;
                returnData.Message = receivedData.ErrorMessage;

                return returnData;
            }

            // Result comes from the remote reply, so a reply without error can still report
            // failure.
            returnData.Result = receivedData.Data.Result;
            returnData.Message = receivedData.Data.Message;
            returnData.Data = receivedData.Data.Message;
            return returnData;

        }
    }
}
