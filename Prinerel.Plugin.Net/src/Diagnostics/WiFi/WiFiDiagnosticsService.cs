/*
 * Exposes two service endpoints that query a WiFi adapter for SAR configuration through OID
 * requests, returning it either as formatted text or as structured SarData. GetSarDataFormatted
 * needs two queries, first the firmware OID and then the sensor OID, and stops at the first
 * failure; GetSarData needs only the sensor OID. Each query builds a GenericOidStruct, sends it
 * through a lazily created sender that fills the same struct's data array with the reply,
 * hex-dumps the reply at debug level and parses it into a typed buffer. Send and parse failures
 * come back as Result false with a message rather than as exceptions. Logging goes through the
 * context stored by OnServiceBind and is skipped while none is bound.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Prinerel.Data.Message;
using Prinerel.Data.Message.Generic;
using Prinerel.Data.WiFi.Generic;
using Prinerel.Data.WiFi.Sar;
using Prinerel.Data.WiFi.Sar.Extensions;
using Prinerel.Plugin.Net.Diagnostics.WiFi.Data;
using WiFi.Core.Api.Command.Sender.Windows;
using WiFi.Core.Api.Oids.Sender;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;
using Types.Extensions.Arrays;

namespace Prinerel.Plugin.Net.Diagnostics.WiFi
{
    /// <summary>
    /// Endpoints are the methods marked with ServiceEndPointUrl; the context given to OnServiceBind
    /// supplies the logger that every step writes to.
    /// </summary>
    [ServiceBinding("WiFiDiagnosticsService")]
    internal class WiFiDiagnosticsService : IWtfService, IDisposable
    {
        /// <summary>
        /// Null until OnServiceBind runs; every log call goes through ?. so the queries still run
        /// while unbound, just without logging.
        /// </summary>
        private IServiceContext m_ServiceContext;

        /// <summary>
        /// Lazy, so the sender is not constructed until the first query calls Value; this one is
        /// used only by GetSarDataFormatted.
        /// </summary>
        private readonly Lazy<IOidSender<GenericOidStruct>> m_FwOidBufferOidSender;
        /// <summary>
        /// Used by both endpoints for the sensor OID query.
        /// </summary>
        private readonly Lazy<IOidSender<GenericOidStruct>> m_SarConfigurationSensorOidSender;

        /// <summary>
        /// Builds both senders with the same argument 0u; the other constructor lets other senders
        /// be supplied.
        /// </summary>
        internal WiFiDiagnosticsService()
            : this(
                new Lazy<IOidSender<GenericOidStruct>>(() => new OidSender<GenericOidStruct>(0u)),
                new Lazy<IOidSender<GenericOidStruct>>(() => new OidSender<GenericOidStruct>(0u)))
        {
        }

        /// <summary>
        /// Stores the lazies without forcing them; a null argument only fails when a query reads
        /// Value, which the Try method catches and turns into a false result.
        /// </summary>
        internal WiFiDiagnosticsService(
            Lazy<IOidSender<GenericOidStruct>> fwBufferOidSender,
            Lazy<IOidSender<GenericOidStruct>> sarConfigurationSensorOidSender)
        {
            m_FwOidBufferOidSender = fwBufferOidSender;
            m_SarConfigurationSensorOidSender = sarConfigurationSensorOidSender;
        }

        public void Dispose()
        {
            // Intentionally left empty.
        }

        /// <summary>
        /// Keeps the context for logging; a later call replaces the earlier one.
        /// </summary>
        public void OnServiceBind(IServiceContext serviceContext)
        {
            m_ServiceContext = serviceContext;
        }

        /// <summary>
        /// If the firmware query fails, the sensor query is never sent, and the first error message
        /// is returned unchanged.
        /// </summary>
        [ServiceEndPointUrl("GetSarDataFormatted")]
        internal OperationMessage GetSarDataFormatted()
        {
            if (!TrySendSarConfigurationFwOid(out string errorMessage, out SarConfigurationFwOidBufferVer1 sarConfigurationFwOidBufferVer1))
            {
                return new OperationMessage
                {
                    Result = false,
                    Message = errorMessage
                };
            }

            // errorMessage is reused here; on success it holds the sensor success text, which is
            // discarded because only failures return it.
            if (!TrySendSarConfigurationSensorOid(out errorMessage, out SarConfigurationSensorOidBufferVer1 sarConfigurationSensorOidBufferVer1))
            {
                return new OperationMessage
                {
                    Result = false,
                    Message = errorMessage
                };
            }

            // A formatting failure reports Result false, with the exception text as the message.
            try
            {
                // Format is called on the sensor buffer with the firmware buffer as its argument,
                // so both queries must have succeeded before this point.
                return new OperationMessage
                {
                    Result = true,
                    Message = sarConfigurationSensorOidBufferVer1.Format(sarConfigurationFwOidBufferVer1)
                };
            }
            catch (Exception e)
            {
                m_ServiceContext?.Logger.Error(e);
                return new OperationMessage
                {
                    Result = false,
                    Message = e.Message
                };
            }
        }

        /// <summary>
        /// Needs only the sensor OID. On success Message carries the parser's success text rather
        /// than an empty string; on failure Data stays null.
        /// </summary>
        [ServiceEndPointUrl("GetSarData")]
        internal OperationReturnDataGeneric<SarData> GetSarData()
        {
            SarData sarData = null;

            bool result = TrySendSarConfigurationSensorOid(
                out string errorMessage,
                out SarConfigurationSensorOidBufferVer1 sarConfigurationSensorOidBufferVer1);

            if (result)
            {
                // Chains starts as an empty array, so a reply with no usable sensor info still
                // yields a non-null, empty list.
                sarData = new SarData
                {
                    SensorType = sarConfigurationSensorOidBufferVer1.PowerSensorType.ToString().ToUpper(),
                    SensorSubType = sarConfigurationSensorOidBufferVer1.PowerSensorSubType.ToString().ToUpper(),
                    Chains = new ChainData[] { }
                };

                // SensorInfo itself may be null, which the ?. covers; chain entries are built only
                // when a generic or an extended block is present.
                if (sarConfigurationSensorOidBufferVer1.SensorInfo?.SarConfigSensorGeneric != null ||
                    sarConfigurationSensorOidBufferVer1.SensorInfo?.SarConfigSensorExtended != null)
                {
                    ChainBandsData chainABand;
                    ChainBandsData chainBBand;
                    // These indices stay 0 when only the extended block is present, because only
                    // the generic block's chain info supplies set indices.
                    uint chainASarTableIndex = 0;
                    uint chainBSarTableIndex = 0;

                    // When both blocks are present, the generic block is the one used.
                    if (sarConfigurationSensorOidBufferVer1.SensorInfo.SarConfigSensorGeneric != null)
                    {
                        chainABand = sarConfigurationSensorOidBufferVer1.SensorInfo.SarConfigSensorGeneric.ChainABand;
                        chainBBand = sarConfigurationSensorOidBufferVer1.SensorInfo.SarConfigSensorGeneric.ChainBBand;
                        chainASarTableIndex = sarConfigurationSensorOidBufferVer1.SensorInfo.SarConfigSensorGeneric.GenericSensorChainInfo.ChainASetIndex;
                        chainBSarTableIndex = sarConfigurationSensorOidBufferVer1.SensorInfo.SarConfigSensorGeneric.GenericSensorChainInfo.ChainBSetIndex;
                    }
                    else
                    {
                        chainABand = sarConfigurationSensorOidBufferVer1.SensorInfo.SarConfigSensorExtended.ChainABand;
                        chainBBand = sarConfigurationSensorOidBufferVer1.SensorInfo.SarConfigSensorExtended.ChainBBand;
                    }

                    // Always exactly two entries, Chain A before Chain B, replacing the empty
                    // array.
                    sarData.Chains = new ChainData[]
                    {
                        CreateChainData("Chain A", chainASarTableIndex, chainABand),
                        CreateChainData("Chain B", chainBSarTableIndex, chainBBand)
                    };
                }
            }
            else
            {
                // The Try method has already logged this failure, so it is logged a second time
                // here.
                m_ServiceContext?.Logger.Error(errorMessage);
            }

            return new OperationReturnDataGeneric<SarData>
            {
                Result = result,
                Message = errorMessage,
                Data = sarData
            };
        }

        /// <summary>
        /// Copies the band table returned by GetChainBandsWithoutBadValues, so any band that call
        /// drops never appears. Dictionary.Add throws ArgumentException on a repeated key, so the
        /// keys from that call must be unique.
        /// </summary>
        private ChainData CreateChainData(string chainName, uint sarTableIndex, ChainBandsData chainBandsData)
        {
            var chainData = new ChainData
            {
                ChainName = chainName,
                SarTableIndex = sarTableIndex,
                SarTableData = new Dictionary<string, string>()
            };

            foreach (KeyValuePair<string, uint> keyValuePair in chainBandsData.GetChainBandsWithoutBadValues())
            {
                // Values are stored as decimal text, so 12u becomes "12".
                chainData.SarTableData.Add(keyValuePair.Key, keyValuePair.Value.ToString());
            }

            return chainData;
        }

        /// <summary>
        /// Sizes the request with Marshal.SizeOf of the target struct, so the reply bytes must
        /// match that struct's layout byte for byte.
        /// </summary>
        private bool TrySendSarConfigurationFwOid(out string message, out SarConfigurationFwOidBufferVer1 fwOidBuffer)
        {
            fwOidBuffer = null;
            int fwOidBufferSize = Marshal.SizeOf<SarConfigurationFwOidBufferVer1>();

            try
            {
                GenericOidStruct genericOidStruct = new GenericOidStruct
                {
                    OidVersion = 1,
                    OidSize = (uint)fwOidBufferSize,
                    OidData = new byte[fwOidBufferSize]
                };

                m_ServiceContext?.Logger.Info($"Sending {nameof(SarOidDefs.WiFiSarConfigFwOid)}...");

                // The same struct is passed as both request and response, and the reply is read
                // back from its OidData array, so the sender has to fill that array in place.
                int errorCode = m_FwOidBufferOidSender.Value.SendOidWithResponse(
                    SarOidDefs.WiFiSarConfigFwOid,
                    genericOidStruct,
                    genericOidStruct);

                // Only 0 counts as success; any other code goes into the error message.
                bool result = errorCode == 0;

                if (result)
                {
                    PrintGenericOidData(genericOidStruct);
                    m_ServiceContext?.Logger.Info($"Successfully sent {nameof(SarOidDefs.WiFiSarConfigFwOid)}.");
                    m_ServiceContext?.Logger.Info($"Parsing {nameof(SarConfigurationFwOidBufferVer1)}.");

                    // Convert data
                    IntPtr ptr = Marshal.AllocHGlobal(fwOidBufferSize);
                    // Copies the reply into unmanaged memory so PtrToStructure can lay it out as
                    // the struct; the block is freed right after the conversion.
                    Marshal.Copy(genericOidStruct.OidData, 0, ptr, fwOidBufferSize);

                    fwOidBuffer = (SarConfigurationFwOidBufferVer1)Marshal.PtrToStructure(ptr, typeof(SarConfigurationFwOidBufferVer1));

                    Marshal.FreeHGlobal(ptr);

                    message = $"Successfully created {nameof(SarConfigurationFwOidBufferVer1)}.";
                    m_ServiceContext?.Logger.Info(message);
                }
                else
                {
                    // For example, code 5 gives "Failed to send WiFiSarConfigFwOid, Error code
                    // 5.".
                    message = $"Failed to send {nameof(SarOidDefs.WiFiSarConfigFwOid)}, Error code {errorCode}.";
                    m_ServiceContext?.Logger.Error(message);
                }

                return result;
            }
            catch (Exception e)
            {
                // Any exception becomes a false result carrying the exception text, including one
                // thrown while the lazy sender is created.
                m_ServiceContext?.Logger.Error(e);
                message = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Follows the same request pattern as the firmware query, but the buffer size comes from
        /// SarOidDefs and the reply bytes go straight to the buffer's constructor instead of
        /// through marshaling.
        /// </summary>
        private bool TrySendSarConfigurationSensorOid(out string message, out SarConfigurationSensorOidBufferVer1 sensorOidBuffer)
        {
            sensorOidBuffer = null;

            try
            {
                var genericOidStruct = new GenericOidStruct
                {
                    OidVersion = 1,
                    OidSize = (uint)SarOidDefs.SarConfigurationSensorOidBufferVer1Size,
                    OidData = new byte[SarOidDefs.SarConfigurationSensorOidBufferVer1Size]
                };

                m_ServiceContext?.Logger.Info($"Sending {nameof(SarOidDefs.WiFiSarConfigSensorDynamicOid)}...");

                int errorCode = m_SarConfigurationSensorOidSender.Value.SendOidWithResponse(
                    SarOidDefs.WiFiSarConfigSensorDynamicOid,
                    genericOidStruct,
                    genericOidStruct);

                bool result = errorCode == 0;

                if (result)
                {
                    PrintGenericOidData(genericOidStruct);
                    m_ServiceContext?.Logger.Info($"Successfully sent {nameof(SarOidDefs.WiFiSarConfigSensorDynamicOid)}.");
                    m_ServiceContext?.Logger.Info($"Parsing {nameof(SarConfigurationSensorOidBufferVer1)}.");

                    // Parsing errors thrown by this constructor fall into the catch below and
                    // become a false result.
                    sensorOidBuffer = new SarConfigurationSensorOidBufferVer1(genericOidStruct.OidData);

                    message = $"Successfully created {nameof(SarConfigurationSensorOidBufferVer1)}.";
                    m_ServiceContext?.Logger.Info(message);
                }
                else
                {
                    message = $"Failed to send {nameof(SarOidDefs.WiFiSarConfigSensorDynamicOid)}, Error code {errorCode}.";
                    m_ServiceContext?.Logger.Error(message);
                }

                return result;
            }
            catch (Exception e)
            {
                m_ServiceContext?.Logger.Error(e);
                message = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Dumps the raw reply as hex at debug level; ?? string.Empty logs an empty line when
        /// ToHexString yields null.
        /// </summary>
        private void PrintGenericOidData(GenericOidStruct genericOidStruct)
        {
            m_ServiceContext?.Logger.Debug("OidData value: ");
            m_ServiceContext?.Logger.Debug(genericOidStruct.OidData.ToHexString() ?? string.Empty);
        }
    }
}
