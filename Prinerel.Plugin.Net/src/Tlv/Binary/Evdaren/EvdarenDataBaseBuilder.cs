/*
 * Exposes a plugin service endpoint that reads a TLV binary file, parses it into TLV structures,
 * and maps them into an EvdarenDbData object with the ToEvdarenDbData extension. OnServiceBind
 * must run before the endpoint is called, because the stored context supplies the logger used
 * while parsing. A missing file, or any exception from reading, parsing or mapping, produces a
 * failure result with no DbData instead of propagating to the caller.
 */
using System;
using System.IO;
using System.Linq;

using Evdaren.Data.Tlv.Parser;

using Prinerel.Plugin.Net.Data.Generic;
using Prinerel.Plugin.Net.Tlv.Binary.Data.Json;
using Prinerel.Plugin.Net.Tlv.Extensions;

using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;

namespace Prinerel.Plugin.Net.Tlv.Binary.Evdaren
{
    [ServiceBinding(nameof(EvdarenDataBaseBuilder))]
    internal class EvdarenDataBaseBuilder : IWtfService, IDisposable
    {
        private readonly ITlvDataParser m_TlvDataParser;

        private IServiceContext m_ServiceContext = null;

        /// <summary>
        /// The default constructor creates a new parser; the other constructor accepts one supplied
        /// from outside.
        /// </summary>
        internal EvdarenDataBaseBuilder() : this(TlvDataParser.CreateNew())
        {
        }

        internal EvdarenDataBaseBuilder(ITlvDataParser tlvDataParser)
            => this.m_TlvDataParser = tlvDataParser;

        public void Dispose()
        {
            // NO OP ;)
        }

        public void OnServiceBind(IServiceContext serviceContext)
            => this.m_ServiceContext = serviceContext;
        
        [ServiceEndPointUrl(nameof(BuildEvdarenDataBaseFormFile))]
        internal EvdarenDataBaseReturnData BuildEvdarenDataBaseFormFile(TlvFileReceiveData tlvFileReceiveData)
        {
            // A missing path returns early with Result false; File.Exists also returns false for a
            // null or empty path, so those cases end here too.
            if (!File.Exists(tlvFileReceiveData.TlvFilePath))
            {
                return new EvdarenDataBaseReturnData()
                {
                    CallResult = new OperationMessage
                    {
                        Result = false,
                        Message = tlvFileReceiveData.TlvFilePath + " does not exit."
                    }
                };
            }

            try
            {
                var tlvFileBytes = File.ReadAllBytes(tlvFileReceiveData.TlvFilePath);

                m_ServiceContext.Logger.Debug("Going to parse " + tlvFileReceiveData.TlvFilePath + " ...");
                // The whole file is parsed in one call, and any parse error falls through to the
                // catch below.
                var allTlvData = m_TlvDataParser.GetAllTlvData(tlvFileBytes);
                m_ServiceContext.Logger.Debug("Successfully parsed " + tlvFileReceiveData.TlvFilePath + ".");
                m_ServiceContext.Logger.Debug(string.Format("Found {0} tlvs.", allTlvData.Count()));

                // Mapping to the database runs while this object is built, so an exception from
                // ToEvdarenDbData is also caught below and turned into a failure result.
                return new EvdarenDataBaseReturnData()
                {
                    CallResult = new OperationMessage
                    {
                        Result = true,
                        Message = "Successfully Converted All Tlvs to Evdaren Data Base."
                    },
                    DbData = allTlvData.ToEvdarenDbData()
                };
            }
            catch (Exception exception)
            {
                // Only the exception's message is returned; the exception itself is not logged
                // here.
                return new EvdarenDataBaseReturnData()
                {
                    CallResult = new OperationMessage
                    {
                        Result = false,
                        Message = exception.Message
                    }
                };
            }
        }
    }
}
