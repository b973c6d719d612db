/*
 * Hands out one shared formatter per output format, chosen by file extension with or without the
 * leading dot. The table is static, so every factory instance returns the same formatter objects,
 * and Lazy builds each one on its first request.
 */
using System;
using System.Collections.Generic;
using Prinerel.Plugin.Net.Tlv.EvdarenDb.Formatter.Bin;
using Prinerel.Plugin.Net.Tlv.EvdarenDb.Formatter.Yaml;

namespace Prinerel.Plugin.Net.Tlv.EvdarenDb.Formatter.Factory
{
    internal class EvdarenDbFormatterFactory : IEvdarenDbFormatterFactory
    {
        private static readonly Dictionary<string, Lazy<IEvdarenDbFormatter>> EvdarenFormatterInstances;

        static EvdarenDbFormatterFactory()
        {
            EvdarenFormatterInstances = new Dictionary<string, Lazy<IEvdarenDbFormatter>>
            {
                [".bin"] = new Lazy<IEvdarenDbFormatter>(() => new EvdarenDbBinFormatter()),
                [".yaml"] = new Lazy<IEvdarenDbFormatter>(() => new EvdarenDbYamlFormatter())
            };

            // Reuses the same Lazy objects, so "bin" and ".bin" return one shared instance.
            EvdarenFormatterInstances["bin"] = EvdarenFormatterInstances[".bin"];
            EvdarenFormatterInstances["yaml"] = EvdarenFormatterInstances[".yaml"];
        }

        internal static IEvdarenDbFormatterFactory CreateNew()
        {
            return new EvdarenDbFormatterFactory();
        }

        private EvdarenDbFormatterFactory()
        { }

        public IEvdarenDbFormatter GetEvdarenDbFormatter(string fileExt)
        {
            // Keys use the default case-sensitive comparer, so ".BIN" or "BIN" throws here, and a
            // null extension makes ContainsKey throw ArgumentNullException.
            if(!EvdarenFormatterInstances.ContainsKey(fileExt))
                throw new ArgumentException($"Could find any registered EvdarenDbFormatter for {fileExt}.");

            return EvdarenFormatterInstances[fileExt].Value;
        }
    }
}
