/*
 * Plugs a YAML writer into YamlDotNet serialization: the converter claims every type and hands
 * each value straight to the injected IYamlWriter, which emits the YAML events itself.
 */
namespace Prinerel.Plugin.Net.Tlv.Yaml.Converter
{
    using System;
    using YamlDotNet.Core;
    using YamlDotNet.Serialization;
    using Prinerel.Plugin.Net.Tlv.Yaml.Converter.YamlWriter;

    internal class TlvYamlConverter : IYamlTypeConverter
    {
        private readonly IYamlWriter m_Writer;

        internal TlvYamlConverter(IYamlWriter writer)
        {
            m_Writer = writer;
        }

        /// <summary>
        /// Returning true for any type means the serializer never falls back to its own handling
        /// for any value.
        /// </summary>
        public bool Accepts(Type type)
        {
            return true;
        }

        public object ReadYaml(IParser parser, Type type)
        {
            return null;
        }

        public void WriteYaml(IEmitter emitter, object value, Type type)
        {
            m_Writer.WriteYaml(emitter, value);
        }
    }
}
