/*
 * Serves two endpoints that relay preset requests to a service named "prinerel": one fetches its
 * presets and the other selects one. Each call resolves that service anew through the context
 * stored at bind time, waiting up to one second, and answers with a fixed offline message if it
 * cannot be found. Reply errors are logged and copied into the outgoing message; otherwise data is
 * converted between the public and service preset shapes. OnServiceBind must run before either
 * endpoint, since both read the stored context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;
using WtfPlugin.Net.Api.Service.Proxy;
using WtfPlugin.Net.Api.Service.Provider.Configuration;
using WtfPlugin.Net.Api.Service.Proxy.Data;

using Prinerel.API.Plugin.Net.Data;
using Prinerel.API.Plugin.Net.Data.Presets;

namespace Prinerel.API.Plugin.Net.API
{
    /// <summary>
    /// Exposes reading the available capture presets and choosing one, translating between the
    /// public and service-side preset shapes.
    /// </summary>
    [ServiceBinding("ApiConfigService")]
    internal class ApiConfigService 
        : IWtfService
    {
        #region Private Members

        /// <summary>
        /// Set only by OnServiceBind; both endpoints dereference it, so calling them before binding
        /// throws a NullReferenceException.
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

        [ServiceEndPointUrl("GetAllPresets")]
        internal OperationReturnDataGeneric<IEnumerable<ApiPresetData>> GetAllPresets()
        {
            var returnData = new OperationReturnDataGeneric<IEnumerable<ApiPresetData>>();

            // Passed by ref to GetService, so the provider may change it; the log line below reads
            // ServiceName from it after that call.
            var serviceProviderConfiguration = new ServiceProviderConfiguration
            {
                ServiceName = "prinerel",
                ServiceResolveTimeOut = TimeSpan.FromSeconds(1)
            };

            var serviceProxy = this.m_ServiceContext.ServiceProvider.GetService(ref serviceProviderConfiguration);
            // On this path neither Result nor Data is assigned, so both keep whatever the new
            // envelope starts with.
            if (serviceProxy == null)
            {
                this.m_ServiceContext.Logger.Error($"GetAllPresets Error resolving service {serviceProviderConfiguration.ServiceName}");

                returnData.Message = "PRINEREL service is offline";
                return returnData;
            }

            // The request body is an empty string; the reply is the service's envelope around a list
            // in the service's own preset format.
            var receivedData = serviceProxy.Call<OperationReturnDataGeneric<List<InternalPresetData>>, string>("get_presets_internal", string.Empty);
            // The error check comes before Data is read, so an error reply without a payload never
            // reaches the mapping below.
            if (receivedData.HasError)
            {
                this.m_ServiceContext.Logger.Error(receivedData.ErrorMessage);

                // Result is set to false explicitly here, unlike the offline path above.
                returnData.Result = false;
                returnData.Message = receivedData.ErrorMessage;
                return returnData;
            }

            returnData.Result = true;
            returnData.Message = "Successfully executed GetAllPresets";
            // Maps each service preset to the public shape so the "preset_id" JSON name stays
            // internal; a null list would throw here.
            returnData.Data = receivedData.Data.Data.Select(internalPreset => new ApiPresetData { Name = internalPreset.Name, PresetId = internalPreset.PresetId });
            // Data holds a deferred LINQ query, so the projection runs only when the caller
            // enumerates it, and each enumeration builds fresh ApiPresetData objects.
            return returnData;
        }

        /// <summary>
        /// The preset is passed on field by field; a null preset throws before any call is made.
        /// </summary>
        [ServiceEndPointUrl("SetPreset")]
        internal OperationReturnDataGeneric<string> SetPreset(ApiPresetData preset)
        {
            var returnData = new OperationReturnDataGeneric<string>();

            var serviceProviderConfiguration = new ServiceProviderConfiguration
                                               {
                                                    ServiceName = "prinerel",
                                                    ServiceResolveTimeOut = TimeSpan.FromSeconds(1)
                                               };

            // Resolution is repeated per request rather than cached, so a service that comes
            // online later is picked up by the next call.
            var serviceProxy = this.m_ServiceContext.ServiceProvider.GetService(ref serviceProviderConfiguration);
            if (serviceProxy == null)
            {
                this.m_ServiceContext.Logger.Error($"SetPreset Error resolving service {serviceProviderConfiguration.ServiceName}");

                returnData.Message = "PRINEREL service is offline";
                return returnData;
            }

            // The reply type carries only a message and a result flag, so nothing about the chosen
            // preset comes back beyond that text.
            var receivedData = serviceProxy.Call<OperationReturnData, InternalPresetData>("set_preset",
                                                                      new InternalPresetData
                                                                      {
                                                                          PresetId = preset.PresetId,
                                                                          Name = preset.Name,
                                                                      });

            // Unlike the other endpoints this one guards a null reply and returns a failure
            // without logging it.
            if (receivedData == null)
            {
                return new OperationReturnDataGeneric<string>
                       {
                           Message = "receivedData is null",
                           Result = false
                       };
            }

            if (receivedData.HasError)
            {
                this.m_ServiceContext.Logger.Error(receivedData.ErrorMessage);

                // Result is not assigned on this error path, unlike the matching path in
                // GetAllPresets.
                returnData.Message = receivedData.ErrorMessage;
                return returnData;
            }

            // The service's own Result flag is passed through, so a reply without HasError can
            // still report Result false; its message fills both Message and Data.
            return new OperationReturnDataGeneric<string>
                   {
                       Message = receivedData.Data.Message,
                       Result = receivedData.Data.Result,
                       Data = receivedData.Data.Message
                   };

        }
    }
}
