/*
 * Contract for writing an object through a YAML emitter.
 */
using YamlDotNet.Core;

namespace Prinerel.Plugin.Net.Tlv.Yaml.Converter.YamlWriter
{
    internal interface IYamlWriter
    {
        void WriteYaml(IEmitter emitter, object @object);
    }
}
