/*
 * Writes a database as YAML text. It checks both arguments, forces a ".yaml" extension and turns
 * the data into TLV bytes. The injected parser reads those bytes back into structs, which are
 * flattened into a list of dictionaries under the single key "tlvs". A YamlDotNet serializer whose
 * emitter quotes short "data" values serializes that dictionary, and the method overwrites the
 * file and returns the final path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Extensions;
using Evdaren.Data.Tlv.Parser;
using Evdaren.Data.Tlv.Parser.Collection.Extensions;
using YamlDotNet.Serialization;

namespace Prinerel.Plugin.Net.Tlv.EvdarenDb.Formatter.Yaml
{
    internal class EvdarenDbYamlFormatter : IEvdarenDbFormatter
    {
        private readonly ITlvDataParser m_TlvDataParser;

        internal EvdarenDbYamlFormatter()
            : this(TlvDataParser.CreateNew())
        {}

        /// <summary>
        /// Lets a caller supply the parser; the parameterless constructor uses
        /// TlvDataParser.CreateNew.
        /// </summary>
        internal EvdarenDbYamlFormatter(ITlvDataParser tlvDataParser)
        {
            m_TlvDataParser = tlvDataParser;
        }

        public string FormatEvdarenDbToFile(string filePath, EvdarenDbData evdarenDbData)
        {
            if(String.IsNullOrEmpty(filePath))
                throw new ArgumentException("filePath is null or empty.");
            if(evdarenDbData == null)
                throw new ArgumentNullException("evdarenDbData is null.");

            if (Path.GetExtension(filePath) != ".yaml")
                filePath = Path.ChangeExtension(filePath, ".yaml");

            var tlvInfo = evdarenDbData.ToTlvData().ToList();
            if(!tlvInfo.Any())
                throw new InvalidDataException("evdarenDbData has no valid tlv info.");

            var flatList = m_TlvDataParser.GetAllTlvStructs(tlvInfo).ToFlatList();
            var parsedTlv = new Dictionary<string, IList<Dictionary<string, object>>>
            {
                ["tlvs"] = flatList
            };

            // Built on each call, so each file gets a fresh QuoteSurroundingDataEventEmitter, and
            // the scalar it remembers never carries over from one file to the next.
            var serializer = new SerializerBuilder()
                .WithEventEmitter(nextEmitter => new QuoteSurroundingDataEventEmitter(nextEmitter))
                .Build();
            var evdarenDbDataAsString = serializer.Serialize(parsedTlv);

            File.WriteAllText(filePath, evdarenDbDataAsString);

            return filePath;
        }
    }
}
