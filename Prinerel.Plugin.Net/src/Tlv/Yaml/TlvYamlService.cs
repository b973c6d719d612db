/*
 * Exposes an endpoint that reads a TLV file, parses it into structs, serializes them to YAML
 * through TlvYamlConverter and writes the result to disk. A missing file or an empty parse is
 * reported in the returned OperationMessage rather than thrown, with an empty YAML path.
 */
namespace Prinerel.Plugin.Net.Tlv.Yaml
{
    using Prinerel.Plugin.Net.Data.Generic;
    using System;
    using System.IO;
    using System.Linq;
    using WtfPlugin.Net.Api.Service.Attributes;
    using WtfPlugin.Net.Api.Service;
    using WtfPlugin.Net.Api.Service.Context;
    using global::Evdaren.Data.Tlv.Parser;
    using Prinerel.Plugin.Net.Tlv.Yaml.Data;
    using YamlDotNet.Serialization;
    using Prinerel.Plugin.Net.Tlv.Yaml.Converter;
    using Prinerel.Plugin.Net.Tlv.Yaml.Converter.YamlWriter;

    [ServiceBinding("TlvYamlService")]
    internal class TlvYamlService : IWtfService, IDisposable
    {
        private readonly ITlvDataParser m_TlvDataParser;
        private IServiceContext m_ServiceContext;

        /// <summary>
        /// The parameterless constructor builds its own parser, while the other constructor lets a
        /// parser be supplied.
        /// </summary>
        internal TlvYamlService() : this(TlvDataParser.CreateNew())
        {
        }

        internal TlvYamlService(ITlvDataParser tlvDataParser)
        {
            m_TlvDataParser = tlvDataParser;
        }

        public void Dispose()
        {
        }

        public void OnServiceBind(IServiceContext serviceContext)
        {
            m_ServiceContext = serviceContext;
        }

        [ServiceEndPointUrl("ConvertTlvFileToYaml")]
        internal TlvToYamlReturnData ConvertTlvFileToYaml(TlvToYamlReceiveData tlvToYamlReceiveData)
        {
            if (!File.Exists(tlvToYamlReceiveData.TlvFilePath))
            {
                var fileNotFound = new OperationMessage { Result = false, Message = tlvToYamlReceiveData.TlvFilePath + " does not exits." };
                return new TlvToYamlReturnData { CallResult = fileNotFound, YamlFilePath = string.Empty };
            }

            var tlvBytes = File.ReadAllBytes(tlvToYamlReceiveData.TlvFilePath);
            var tlvData = m_TlvDataParser.GetAllTlvData(tlvBytes);

            // A file that parses to no TLV entries is reported as a failure, and nothing is
            // written.
            if (!tlvData.Any())
            {
                var tlvEmpty = new OperationMessage { Result = false, Message = tlvToYamlReceiveData.TlvFilePath + " does not contain any tlv data." };
                return new TlvToYamlReturnData { CallResult = tlvEmpty, YamlFilePath = string.Empty };
            }

            // The parsed list is passed as the root value, which the converter forwards to
            // TlvToYamlWriter.
            var yaml = new SerializerBuilder().WithTypeConverter(new TlvYamlConverter(new TlvToYamlWriter())).
                                                        Build().Serialize(tlvData);

            // Without a destination, the YAML goes beside the source with its extension replaced,
            // so data/fw.tlv becomes data/fw.yaml. A given destination is overwritten if it
            // exists.
            var dstPath = string.IsNullOrEmpty(tlvToYamlReceiveData.YamlDestinationFilePath) ? Path.ChangeExtension(tlvToYamlReceiveData.TlvFilePath, ".yaml") : tlvToYamlReceiveData.YamlDestinationFilePath;
            File.WriteAllText(dstPath, yaml);

            // The source is deleted only after the YAML has been written, so a write that throws
            // leaves the source in place.
            if (tlvToYamlReceiveData.DeleteTlvFile)
            {
                File.Delete(tlvToYamlReceiveData.TlvFilePath);
            }

            return new TlvToYamlReturnData
            {
                CallResult = new OperationMessage { Result = true },
                YamlFilePath = dstPath
            };
        }
    }
}
