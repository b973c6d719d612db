/*
 * Contract for reading a value of a requested type from a YAML parser.
 */
using System;

using YamlDotNet.Core;

namespace Prinerel.Plugin.Net.Tlv.Yaml.Converter.YamlReader
{
    internal interface IYamlReader
    {
        object ReadYaml(IParser parser, Type type);
    }
}
