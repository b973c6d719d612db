/*
 * Exposes a plugin service endpoint that reads a TLV binary file, parses every TLV structure in
 * it, and returns each structure as a JSON object. OnServiceBind must be called first, because the
 * stored context's logger is used throughout. Failures are handled at two levels: a missing file
 * or a read or parse error yields Result false with an empty list, while a single structure that
 * fails to convert is logged and left out, and Result stays true.
 */
using System;
using System.IO;
using System.Linq;

using Newtonsoft.Json.Linq;

using Evdaren.Data.Tlv.Parser;

using Prinerel.Plugin.Net.Data.Generic;
using Prinerel.Plugin.Net.Tlv.Binary.Data.Json;
using Prinerel.Plugin.Net.Tlv.Extensions;

using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;

namespace Prinerel.Plugin.Net.Tlv.Binary
{
    [ServiceBinding(nameof(TlvBinService))]
    internal class TlvBinService : IWtfService, IDisposable
    {
        private readonly ITlvDataParser m_TlvDataParser;

        private IServiceContext m_ServiceContext = null;

        /// <summary>
        /// The default constructor creates a new parser; the other constructor accepts one supplied
        /// from outside.
        /// </summary>
        internal TlvBinService()
            : this(TlvDataParser.CreateNew())
        {
        }

        internal TlvBinService(ITlvDataParser tlvDataParser)
            => this.m_TlvDataParser = tlvDataParser;

        public void Dispose()
        {
            // NO OP ;)
        }

        public void OnServiceBind(IServiceContext serviceContext)
            => this.m_ServiceContext = serviceContext;

        [ServiceEndPointUrl(nameof(ConvertTlvFileToJsonData))]
        internal TlvFileReturnData ConvertTlvFileToJsonData(TlvFileReceiveData tlvFileReceiveData)
        {
            // A missing, null or empty path returns early; every failure response carries an empty
            // Tlvs list rather than null.
            if (!File.Exists(tlvFileReceiveData.TlvFilePath))
            {
                return new TlvFileReturnData()
                {
                    CallResult = new OperationMessage
                    {
                        Result = false,
                        Message = tlvFileReceiveData.TlvFilePath + " does not exits."
                    },
                    Tlvs = Enumerable.Empty<JObject>().ToList()
                };
            }

            try
            {
                var tlvFileBytes = File.ReadAllBytes(tlvFileReceiveData.TlvFilePath);

                m_ServiceContext.Logger.Debug("Going to parse " + tlvFileReceiveData.TlvFilePath + " ...");
                var allTlvData = m_TlvDataParser.GetAllTlvData(tlvFileBytes);
                m_ServiceContext.Logger.Debug("Successfully parsed " + tlvFileReceiveData.TlvFilePath + ".");
                m_ServiceContext.Logger.Debug(string.Format("Found {0} tlvs.", allTlvData.Count()));

                // Result is set to true before any conversion runs, and it stays true even if some
                // or all structures fail to convert below.
                var retData = new TlvFileReturnData()
                {
                    CallResult = new OperationMessage
                    {
                        Result = true,
                        Message = "Successfully All Tlv data to Json."
                    },
                    Tlvs = new System.Collections.Generic.List<JObject>()
                };

                // ToList materializes the parsed sequence so that List.ForEach can run, and the
                // output keeps the parser's order.
                allTlvData.ToList().ForEach(tlvStruct =>
                {
                    // A try around each structure keeps one bad TLV from aborting the rest; for
                    // example, with 5 parsed and 1 failing, 4 objects are returned and Result is
                    // still true.
                    try
                    {
                        m_ServiceContext.Logger.Debug("Going to convert " + tlvStruct.StructType + " to Json.");
                        retData.Tlvs.Add(tlvStruct.ToJsonObject());
                        m_ServiceContext.Logger.Debug("Successfully converted " + tlvStruct.StructType + " to Json.");
                    }
                    catch (Exception exception)
                    {
                        // Logs the failing structure type first, then the exception details.
                        m_ServiceContext.Logger.Error("Error converting " + tlvStruct.StructType + " to Json.");
                        m_ServiceContext.Logger.Error(exception);
                    }
                });

                return retData;
            }
            catch (Exception exception)
            {
                // Read or parse failures return the exception message with an empty list.
                return new TlvFileReturnData()
                {
                    CallResult = new OperationMessage
                    {
                        Result = false,
                        Message = exception.Message
                    },
                    Tlvs = Enumerable.Empty<JObject>().ToList()
                };
            }
        }
    }
}
