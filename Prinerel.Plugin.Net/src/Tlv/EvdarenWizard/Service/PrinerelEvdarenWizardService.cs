/*
 * Exposes four endpoints of a plugin service that return channel configuration, preset channel
 * data, channel infos and group infos, each wrapped in an OperationReturnDataGeneric with a Result
 * flag and an error Message. The work is done by a data provider built once from the assembly's
 * directory, with each query run on a pool thread through Task.Run. Two endpoints also need the
 * Wi-Fi device's MAC and PHY names, fetched once from DeviceInfoService and cached in a field.
 * GetChannelsFromPreset also fetches preset commands from a second remote service. OnServiceBind
 * must run before any endpoint, because logging and service resolution go through the stored
 * context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Prinerel.Data.Message.Generic;
using Prinerel.Plugin.Net.Tlv.Data.Channels;
using Prinerel.Plugin.Net.Tlv.Data.Channels.ChannelConfigurations;
using Prinerel.Plugin.Net.Tlv.Data.Json;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Commands;
using Prinerel.Plugin.Net.Tlv.EvdarenWizard.DataProvider;
using Prinerel.Plugin.Net.WiFi.DeviceInfo.Data;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;
using WtfPlugin.Net.Api.Service.Provider.Configuration;
using WtfPlugin.Net.Api.Service.Proxy;
using WtfPlugin.Net.Api.Service.Proxy.Data;

namespace Prinerel.Plugin.Net.Tlv.EvdarenWizard.Service
{
    [ServiceBinding("PrinerelEvdarenWizardService")]
    public class PrinerelEvdarenWizardService : IWtfService, IDisposable
    {
        /// <summary>
        /// Cached device info. It stays null until a SetDeviceInfo call succeeds, so each call to
        /// the preset or channel-info endpoints retries the fetch until it works.
        /// </summary>
        private WifiDeviceInfoData _wifiDeviceInfoData;
        /// <summary>
        /// Set only by OnServiceBind. Until then, the endpoints' catch blocks and both remote-call
        /// helpers would dereference null.
        /// </summary>
        private IServiceContext _serviceContext = null;
        /// <summary>
        /// Stays null if the constructor threw. Every endpoint checks for this and returns a failed
        /// result instead of throwing.
        /// </summary>
        private readonly EvdarenWizardDataProvider _dataProvider;

        public PrinerelEvdarenWizardService()
        {
            try
            {
                // GetDirectoryName can return null, for example for a root path, so the provider
                // then gets an empty base directory. Any exception is swallowed here and surfaces
                // later as the "data provider is null" results.
                _dataProvider = new EvdarenWizardDataProvider(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty);
            }
            catch (Exception)
            {
                // ignore
            }
        }

        public void Dispose()
        { }

        public void OnServiceBind(IServiceContext serviceContext)
        {
            _serviceContext = serviceContext;
        }

        [ServiceEndPointUrl("GetChannelConfiguration")]
        internal async Task<OperationReturnDataGeneric<ChannelConfiguration>> GetChannelConfiguration(ChannelConfigurationRequestData channelConfigurationRequestData)
        {
            // Returns a new failed result directly; nothing is logged.
            if (_dataProvider == null)
            {
                return new OperationReturnDataGeneric<ChannelConfiguration>
                {
                    Result = false,
                    Message = "Evdaren Wizard data provider is null"
                };
            }

            var res = new OperationReturnDataGeneric<ChannelConfiguration>();

            try
            {
                var data =
                    await Task.Run(() => _dataProvider.GetChannelConfiguration(channelConfigurationRequestData));

                // A null from the provider is reported as a plain failure, without an exception
                // message.
                if (data == null)
                {
                    res.Result = false;
                    res.Message = "Error getting channel configuration.";
                    return res;
                }

                res.Result = true;
                res.Data = data;
            }
            catch (Exception exception)
            {
                // Logs the full exception, while the caller only receives its Message text.
                _serviceContext.Logger.Error(exception);
                res.Result = false;
                res.Message = "Error getting channel configuration. Message: " + exception.Message + ".";
            }

            return res;
        }

        [ServiceEndPointUrl("GetChannelsFromPreset")]
        internal async Task<OperationReturnDataGeneric<PresetChannelData>> GetChannelsFromPreset(string presetName)
        {
            // This call runs synchronously on the caller's thread, before the first await. It can
            // block for up to 5 seconds of service resolution plus a 30-second call timeout.
            if (_wifiDeviceInfoData == null)
            {
                SetDeviceInfo();
            }

            // The provider check comes after the device-info fetch, so a missing provider still
            // triggers the remote call.
            if (_dataProvider == null)
            {
                return new OperationReturnDataGeneric<PresetChannelData>
                {
                    Result = false,
                    Message = "Evdaren Wizard data provider is null"
                };
            }

            var res = new OperationReturnDataGeneric<PresetChannelData>();

            try
            {
                // Reached when SetDeviceInfo failed. The failure was already logged there, so only
                // a generic message is returned here.
                if (_wifiDeviceInfoData == null)
                {
                    res.Result = false;
                    res.Message = "Device info is null.";
                    return res;
                }

                // The preset commands are fetched on a pool thread (blocking proxy call). Null
                // means the builder service failed or does not know the preset.
                var commands = await Task.Run(() => GetEvdarenDbCommandsFromPreset(presetName));
                if (commands == null)
                {
                    res.Result = false;
                    res.Message = "Error getting the commands of preset " + presetName + ".";
                    return res;
                }

                // Both names are lowercased before lookup. For example, a PhyName of "Phy0" is
                // passed as "phy0".
                var data =
                    await Task.Run(() => _dataProvider.GetPresetChannelData(presetName,
                        _wifiDeviceInfoData.MacName.ToLower(),
                        _wifiDeviceInfoData.PhyName.ToLower(),
                        commands));

                res.Result = true;
                res.Data = data;
            }
            catch (Exception exception)
            {
                _serviceContext.Logger.Error(exception);
                res.Result = false;
                res.Message = "Error getting channels from preset. Message: " + exception.Message + ".";
            }

            return res;
        }

        [ServiceEndPointUrl("GetChannelInfos")]
        internal async Task<OperationReturnDataGeneric<IEnumerable<ChannelInfo>>> GetChannelInfos()
        {
            // Same lazy fetch as in GetChannelsFromPreset, with the same possible blocking before
            // the first await.
            if (_wifiDeviceInfoData == null)
            {
                SetDeviceInfo();
            }

            if (_dataProvider == null)
            {
                return new OperationReturnDataGeneric<IEnumerable<ChannelInfo>>
                {
                    Result = false,
                    Message = "Evdaren Wizard data provider is null"
                };
            }

            var res = new OperationReturnDataGeneric<IEnumerable<ChannelInfo>>();

            try
            {
                if (_wifiDeviceInfoData == null)
                {
                    res.Result = false;
                    res.Message = "Device info is null.";
                    return res;
                }

                // Runs only after the device-info check, so both names come from a non-null cached
                // object.
                var data =
                    await Task.Run(() => _dataProvider.GetChannelInfos(
                        _wifiDeviceInfoData.MacName.ToLower(),
                        _wifiDeviceInfoData.PhyName.ToLower()));

                res.Result = true;
                res.Data = data;
            }
            catch (Exception exception)
            {
                _serviceContext.Logger.Error(exception);
                res.Result = false;
                res.Message = "Error getting channel infos. Message: " + exception.Message + ".";
            }

            return res;
        }

        [ServiceEndPointUrl("GetGroupInfos")]
        internal async Task<OperationReturnDataGeneric<IEnumerable<GroupInfo>>> GetGroupInfos()
        {
            // This instance is unused when the guard below fires, because the guard returns its
            // own failed result.
            var res = new OperationReturnDataGeneric<IEnumerable<GroupInfo>>();

            if (_dataProvider == null)
            {
                return new OperationReturnDataGeneric<IEnumerable<GroupInfo>>
                {
                    Result = false,
                    Message = "Evdaren Wizard data provider is null"
                };
            }

            try
            {
                // Group infos need neither device info nor a remote service, only the provider.
                var data = await Task.Run(() => _dataProvider.GetGroupInfos());

                res.Result = true;
                res.Data = data;
            }
            catch (Exception exception)
            {
                _serviceContext.Logger.Error(exception);
                res.Result = false;
                res.Message = "Error getting channel group infos. Message: " + exception.Message + ".";
            }

            return res;
        }

        /// <summary>
        /// Resolves DeviceInfoService and fills _wifiDeviceInfoData. It never throws: every failure
        /// is logged and leaves the field unchanged.
        /// </summary>
        private void SetDeviceInfo()
        {
            try
            {
                // Resolution waits up to 5 seconds; the call itself below may take up to 30.
                var config = new ServiceProviderConfiguration
                {
                    ServiceName = "DeviceInfoService",
                    ServiceResolveTimeOut = TimeSpan.FromSeconds(5)
                };

                IWtfServiceProxy proxy = _serviceContext.ServiceProvider.GetService(ref config);
                if (proxy == null)
                {
                    _serviceContext.Logger.Error("SetDeviceInfo, Error resolving service " + config.ServiceName);
                    return;
                }

                var callData = new CallData
                {
                    EndPointUrl = "GetWiFiDeviceInfoData",
                    CallTimeOut = TimeSpan.FromSeconds(30)
                };

                // The endpoint takes no real input, so an empty string is sent as the argument.
                var result = proxy.Call<OperationReturnDataGeneric<WifiDeviceInfoData>, string>(callData, string.Empty);
                // On error the field stays null, and the calling endpoint then reports "Device
                // info is null."
                if (result.HasError)
                {
                    _serviceContext.Logger.Error(result.ErrorMessage);
                }
                else
                {
                    // The outer Data is the proxy's payload, which itself wraps the device info.
                    // If either is null, the resulting exception is caught and logged below.
                    _wifiDeviceInfoData = result.Data.Data;
                    _wifiDeviceInfoData.MacName = "Blazar";
                }
            }
            catch (Exception exception)
            {
                _serviceContext.Logger.Error("Exception in SetDeviceInfo: " + exception.Message);
            }
        }

        /// <summary>
        /// Asks the EvdarenDataBaseBuilderFromImage service for the commands of a preset. It
        /// returns null on a resolution failure, a call error or any exception, and the caller
        /// treats all three the same way.
        /// </summary>
        private IEnumerable<Command> GetEvdarenDbCommandsFromPreset(string preset)
        {
            try
            {
                var config = new ServiceProviderConfiguration
                {
                    ServiceName = "EvdarenDataBaseBuilderFromImage",
                    ServiceResolveTimeOut = TimeSpan.FromSeconds(5)
                };

                IWtfServiceProxy proxy = _serviceContext.ServiceProvider.GetService(ref config);
                if (proxy == null)
                {
                    _serviceContext.Logger.Error("GetEvdarenDbCommandsFromPreset, Error resolving service " + config.ServiceName);
                    return null;
                }

                var callData = new CallData
                {
                    EndPointUrl = "GetEvdarenDbCommandsByPresetImage",
                    CallTimeOut = TimeSpan.FromSeconds(30)
                };

                // The preset name is sent typed as object, with the same 30-second call timeout as
                // the device-info request.
                var result = proxy.Call<EvdarenDataBaseCommandsReturnData, object>(callData, preset);
                if (result.HasError)
                {
                    _serviceContext.Logger.Error(result.ErrorMessage);
                }
                else
                {
                    // Only this path returns non-null. It passes on the service's command sequence
                    // as received, which may itself be null.
                    return result.Data.Commands;
                }
            }
            catch (Exception exception)
            {
                _serviceContext.Logger.Error("Exception in GetEvdarenDbCommandsFromPreset: " + exception.Message);
            }

            // Reached after a logged call error or a caught exception.
            return null;
        }
    }
}
