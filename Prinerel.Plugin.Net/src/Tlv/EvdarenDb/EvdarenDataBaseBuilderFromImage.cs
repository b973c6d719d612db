using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prinerel.Data.Message;
using Prinerel.Data.Message.Generic;
using Prinerel.Data.WiFi.Tlv;
using Prinerel.Plugin.Net.Tlv.Data.Json;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Regions;
using Prinerel.Plugin.Net.Tlv.EvdarenDb.TlvToDbConverter;
using Evdaren.Data.Tlv.Parser;
using Evdaren.Data.Tlv.Parser.Collection;
using WiFi.Core.Api.Command.Sender.Windows;
using WiFi.Core.Api.Oids.Sender;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;

using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb;
using WtfPlugin.Net.Api.Service.Events.Subscriber.Attributes;

namespace Prinerel.Plugin.Net.Tlv.EvdarenDb
{
	// This class does not have plugin base class
	// Ariel (rexp service), will call this service to get evdaren data base, direct from driver.
	[ServiceBindingAttribute("EvdarenDataBaseBuilderFromImage")]
    // ReSharper disable once InconsistentNaming
    internal class EvdarenDataBaseBuilderFromImage : IEvdarenDbDataProvider
    {
	    #region Private Methods

        /// <summary>
        /// Relative to the directory of the executing assembly; read only when the driver cannot
        /// supply the regions.
        /// </summary>
        private static readonly string DefaultRegionsFilePath = "Regions/DefaultRegions.json";

	    /// <summary>
	    /// Flattens the regions of every cached preset into one sequence, dropping duplicates by
	    /// Region's own equality.
	    /// </summary>
	    private IEnumerable<Region> GetAllDefaultRegionsInternal()
	    {
		    return m_LastTlvDataUsedMap.Values.SelectMany(db => db.Regions)
			    .Distinct();
	    }
        #endregion

        // OIDs used to read the tlv data from the driver
        private const uint TlvSizeOid = 0xFF400224;
        /// <summary>
        /// Sent in this order: the size OID reports how many bytes to allocate, then the info OID
        /// fills a buffer of that size.
        /// </summary>
        private const uint TlvInfoOid = 0xFF400225;

        // sync object
        private readonly object m_SyncObject;

        // Dependencies

        // tlv parser
        private readonly ITlvDataParser m_TlvDataParser;
        // Lazy load - we don't want to create oid sender when we start plugin.
        private readonly Lazy<IOidSender<TlvSizeDataStruct>> m_TlvSizeOidSender;
        private readonly Lazy<IOidSender<TlvInfoDataStruct>> m_TlvInfoOidSender;
        private readonly IDebugTlvInfoDataToEvdarenDataBaseConverter m_TlvInfoDataToEvdarenDataBaseConverter;

        /// <summary>
        /// An empty map means the driver has not been read yet, or was reset by a device init
        /// event. Every endpoint triggers a driver read while it is empty.
        /// </summary>
        private IDictionary<string, EvdarenDbData> m_LastTlvDataUsedMap;

        /// <summary>
        /// The senders are wrapped in Lazy, so no OID sender exists until the first driver read
        /// touches Value.
        /// </summary>
        internal EvdarenDataBaseBuilderFromImage()
            : this(
                TlvDataParser.CreateNew(),
                new Lazy<IOidSender<TlvSizeDataStruct>>(() => new OidSender<TlvSizeDataStruct>(0)),
                new Lazy<IOidSender<TlvInfoDataStruct>>(() => new OidSender<TlvInfoDataStruct>(0)),
                new DebugTlvInfoDataToEvdarenDataBaseConverter())
        {
            
        }


        internal EvdarenDataBaseBuilderFromImage(
            Lazy<IOidSender<TlvSizeDataStruct>> tlvSizeOidSender,
            Lazy<IOidSender<TlvInfoDataStruct>> tlvInfoOidSender)
            : this(
                TlvDataParser.CreateNew(),
                tlvSizeOidSender,
                tlvInfoOidSender,
                new DebugTlvInfoDataToEvdarenDataBaseConverter())
        {

        }

        internal EvdarenDataBaseBuilderFromImage(
            Lazy<IOidSender<TlvSizeDataStruct>> tlvSizeOidSender,
            Lazy<IOidSender<TlvInfoDataStruct>> tlvInfoOidSender,
            IDebugTlvInfoDataToEvdarenDataBaseConverter tlvInfoDataToEvdarenDataBaseConverter)
            : this(
                TlvDataParser.CreateNew(),
                tlvSizeOidSender,
                tlvInfoOidSender,
                tlvInfoDataToEvdarenDataBaseConverter)
        {

        }

        // Current wtf service plugin context
        private IServiceContext m_ServiceContext = null;

        private readonly string SuccessMessage = "Successfully created evdaren data base from internal image.";
        internal EvdarenDataBaseBuilderFromImage(
            ITlvDataParser tlvDataParser,
            Lazy<IOidSender<TlvSizeDataStruct>> tlvSizeOidSender,
            Lazy<IOidSender<TlvInfoDataStruct>> tlvInfoOidSender,
            IDebugTlvInfoDataToEvdarenDataBaseConverter tlvInfoDataToEvdarenDataBaseConverter)
        {
            // Every endpoint locks on this object before it touches m_LastTlvDataUsedMap.
            m_SyncObject = new object();
            m_TlvDataParser = tlvDataParser;
            m_TlvSizeOidSender = tlvSizeOidSender;
            m_TlvInfoOidSender = tlvInfoOidSender;
            m_TlvInfoDataToEvdarenDataBaseConverter = tlvInfoDataToEvdarenDataBaseConverter;
            m_LastTlvDataUsedMap = new Dictionary<string, EvdarenDbData>();
        }

        // Plugin Interface Methods

        // We have no external resource to release - not like 1902 plugin which sniffers traffic
        public void Dispose()
        {
            // We don't need to hold onto resource.
        }

        // plugin framework binds service interface to plugin.
        public void OnServiceBind(IServiceContext serviceContext)
        {
            m_ServiceContext = serviceContext;
        }

        // this method is called by UI, gwt, and needs to read current evdaren default names
	    public IEnumerable<Region> GetAllRegions()
	    {
		    return GetAllDefaultRegions();
	    }

        // this needs to be call by tool to get all default regions
	    [ServiceEndPointUrl("GetAllDefaultRegions")]
	    internal List<Region> GetAllDefaultRegions()
	    {
			// Lock since there is concurrent access to m_LastTlvDataUsedMap protected collection by multiple threads
		   lock (m_SyncObject)
		   {
			   // The first call after start or after a device init reads from the driver. A failed
			   // read is not cached, so the next call tries again.
			   if (!m_LastTlvDataUsedMap.Any())
			   {
				   OperationMessage operationMessage = FillEvdarenDbDataFromDriver();
				   if (!operationMessage.Result)
				   {
					   // Fallback when the driver read fails: the bundled default regions file is
					   // returned instead of cached data.
					   string executingDirectory = Path.GetDirectoryName(
						   Assembly.GetExecutingAssembly().Location);

					   string regionJson = File.ReadAllText(
						   Path.Combine(
							   executingDirectory,
							   DefaultRegionsFilePath));

					   // The map stays empty on this path, so the JSON is read again on every call
					   // until a driver read succeeds.
					   return JsonConvert.DeserializeObject<List<Region>>(regionJson);
				   }
			   }
			   return GetAllDefaultRegionsInternal().ToList();
		   }
	    }

		// this method is called from REX-Service: OpenWindowsSpotHostCommand (Plugin name: Prinerel.EvdarenHostCommands.Commands)
	    // the call is forwarded from Open Test-Plan (GUI Angular: OpenHostCommandUiComponent -> EndPoint: OpenWindowsSpotHostCommandUiForm -> OpenWindowsSpotHostCommandUiController)
		[ServiceEndPointUrl("GetAllPresetNamesFromRunningImage")]
		internal OperationReturnDataGeneric<List<string>> GetAllPresetNamesFromRunningImage()
		{
			OperationReturnDataGeneric<List<string>> result = new OperationReturnDataGeneric<List<string>>();

			// Lock since there is concurrent access to m_LastTlvDataUsedMap protected collection by multiple threads
			lock (m_SyncObject)
			{
				if (!m_LastTlvDataUsedMap.Any())
				{
					// The call result reflects the driver read. Data below is still set and is an
					// empty list when the read failed.
					OperationMessage evdarenDbFillResult = FillEvdarenDbDataFromDriver();
					result.Result = evdarenDbFillResult.Result;
					result.Message = evdarenDbFillResult.Message;
				}
				else
				{
					result.Result = true;
					result.Message = SuccessMessage;
				}

				// The keys are copied under the lock, so callers never enumerate the live map.
				result.Data = m_LastTlvDataUsedMap.Keys.ToList();
			}

			return result;
		}

	    [ServiceEndPointUrl("GetEvdarenDbByPresetImage")]
	    internal EvdarenDataBaseReturnData GetEvdarenDbByPresetImage(string presetName)
	    {
		    EvdarenDataBaseReturnData result = new EvdarenDataBaseReturnData
		    {
			    CallResult = new OperationMessage()
		    };

		    // Lock since there is concurrent access to m_LastTlvDataUsedMap protected collection by multiple threads
		    lock (m_SyncObject)
			{
				if (!m_LastTlvDataUsedMap.Any())
				{
					OperationMessage evdarenDbFillResult = FillEvdarenDbDataFromDriver();
					result.CallResult.Result = evdarenDbFillResult.Result;
					result.CallResult.Message = evdarenDbFillResult.Message;
				}
				else
				{
					result.CallResult.Result = true;
					result.CallResult.Message = SuccessMessage;
				}

				// Quotes are stripped before lookup. An unknown preset gives null DbData while
				// CallResult can still be true.
				presetName = presetName.Replace("\"", ""); // Remove '"' double quotations from preset name
				result.DbData = m_LastTlvDataUsedMap.ContainsKey(presetName) ? m_LastTlvDataUsedMap[presetName] : null;
			}

		    return result;
		}

		// this method is called from REX-Service: OpenWindowsSpotHostCommand (Plugin name: Prinerel.EvdarenHostCommands.Commands) $/rex/open/cmdsplan
	    [ServiceEndPointUrl("GetEvdarenDbCommandsByPresetImage")]
	    internal EvdarenDataBaseCommandsReturnData GetEvdarenDbCommandsByPresetImage(string presetName)
	    {
		    EvdarenDataBaseCommandsReturnData result = new EvdarenDataBaseCommandsReturnData
		    {
			    CallResult = new OperationMessage()
		    };

		    // Lock since there is concurrent access to m_LastTlvDataUsedMap protected collection by multiple threads
		    lock (m_SyncObject)
		    {
				if (!m_LastTlvDataUsedMap.Any())
				{
					OperationMessage evdarenDbFillResult = FillEvdarenDbDataFromDriver();
					result.CallResult.Result = evdarenDbFillResult.Result;
					result.CallResult.Message = evdarenDbFillResult.Message;
				}
				else
				{
					result.CallResult.Result = true;
					result.CallResult.Message = SuccessMessage;
				}

				// Same rules as GetEvdarenDbByPresetImage: an unknown preset gives null Commands even
				// when the read succeeded.
				presetName = presetName.Replace("\"", ""); // Remove '"' double quotations from preset name
				result.Commands = m_LastTlvDataUsedMap.ContainsKey(presetName) ? m_LastTlvDataUsedMap[presetName].Commands : null;
			}

		    return result;
	    }

		// dynamic plugin infra calls this method on the device init event, the preset list is cleared so it is read again from the driver.
	    [SubscribeChannel("/device/init")]
	    internal void OnDeviceInitialized(JObject deviceInitData = null)
	    {
			// m_ServiceContext is set in OnServiceBind and is used here without a null check.
			m_ServiceContext.Logger.Info("Received OnDeviceInitialized event.");

			// Lock since there is concurrent access to m_LastTlvDataUsedMap protected collection by multiple threads
		    lock (m_SyncObject)
		    {
				// Clearing the map forces the next endpoint call to read the new image from the
				// driver.
				m_LastTlvDataUsedMap.Clear();
				m_ServiceContext.Logger.Debug("Successfully cleared m_LastTlvDataUsedMap collection.");
			}
		}

		// helpers for GetAllPresetNamesFromRunningImage, and GetEvdarenDbByPresetImage, and GetEvdarenDbCommandsByPresetImage

		private IDictionary<string, EvdarenDbData> GetEvdarenDbData(IEnumerable<byte> tlvData)
	    {
		    return m_TlvInfoDataToEvdarenDataBaseConverter.ConvertTlvDataToEvdarenDb(
			    m_TlvDataParser, tlvData);
	    }

	    private OperationMessage FillEvdarenDbDataFromDriver()
	    {
		    OperationMessage result = new OperationMessage();
		    try
		    {
			    TlvSizeDataStruct tlvSizeData = new TlvSizeDataStruct();

			    m_ServiceContext.Logger.Debug($"Sending {nameof(TlvSizeOid)}(0x{TlvSizeOid:X8})...");
			    // One struct serves as both request and response. The driver writes SizeToAlloc
			    // and Result into it.
			    int oidSendResult = m_TlvSizeOidSender.Value.SendOidWithResponse(
				    TlvSizeOid,
				    tlvSizeData,
				    tlvSizeData);

			    // Success needs both the send return code and the driver's Result field to be
			    // zero.
			    result.Result = (oidSendResult == 0) && tlvSizeData.Result == 0;
			    if (result.Result)
			    {
					m_ServiceContext.Logger.Debug($"Successfully sent {nameof(TlvSizeOid)}, {nameof(tlvSizeData.SizeToAlloc)}=0x{tlvSizeData.SizeToAlloc:X8}.");
					// The buffer is sized from the first reply. For example, SizeToAlloc 0x100
					// gives a 256-byte array.
					TlvInfoDataStruct tlvInfoData = new TlvInfoDataStruct()
				    {
					    TlvData = new byte[tlvSizeData.SizeToAlloc]
				    };

					m_ServiceContext.Logger.Debug($"Sending {nameof(TlvInfoOid)}(0x{TlvInfoOid:X8})...");
					oidSendResult = m_TlvInfoOidSender.Value.SendOidWithResponse(TlvInfoOid, tlvInfoData, tlvInfoData);
				    result.Result = (oidSendResult == 0) && tlvInfoData.Result == 0;
				    if (result.Result)
				    {
						m_ServiceContext.Logger.Debug($"Successfully sent {nameof(TlvInfoOid)}.");
						IDictionary<string, EvdarenDbData> newTlvDataUsedMap = GetEvdarenDbData(tlvInfoData.TlvData);
					    List<KeyValuePair<string, EvdarenDbData>> kvp = newTlvDataUsedMap.ToList();
					    // A parse with no presets counts as a failure and leaves the current map
					    // in place.
					    result.Result = kvp.Any();
					    if (result.Result)
					    {
						    result.Message = SuccessMessage;
						    m_ServiceContext.Logger.Info(result.Message);
						    // The map is replaced as a whole and only with a non-empty result, so
						    // the "empty means unread" rule holds.
						    m_LastTlvDataUsedMap = newTlvDataUsedMap;
					    }
					    else
					    {
							result.Message = "Failed to parser tlv data, evdarenDbData is empty.";
						    m_ServiceContext.Logger.Error(result.Message);
						}
				    }
				    else
				    {
						result.Message = $"Failed to send {nameof(TlvInfoOid)}, result = {oidSendResult}, {nameof(tlvInfoData.Result)} = {tlvInfoData.Result}.";
						m_ServiceContext.Logger.Error(result.Message);
					}
			    }
			    else
			    {
					result.Message = $"Failed to send {nameof(TlvSizeOid)}, result = {oidSendResult}, {nameof(tlvSizeData.Result)} = {tlvSizeData.Result}.";
					m_ServiceContext.Logger.Error(result.Message);
				}
		    }
		    catch (Exception ex)
		    {
				m_ServiceContext.Logger.Error(ex);
			    result.Result = false;
			    // Null reference failures are turned into a retry prompt; any other exception
			    // message is passed through unchanged.
			    if (ex.Message.Contains("Object reference"))
			    {
				    result.Message = "An error while sending or parsing OID, please try again.";
			    }
			    else
			    {
					result.Message = ex.Message;
				}
				
			}
		    return result;
	    }
	}
}
