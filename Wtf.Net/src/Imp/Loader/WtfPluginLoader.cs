/*
 * Loads plugin services from the assemblies named in a configuration and creates instances of the
 * configured types. A per-instance map from simple assembly names to assemblies, seeded from the
 * current domain, lets an assembly that is already loaded be reused instead of loaded again. While
 * LoadAllPlugins runs, an AssemblyLoad handler adds newly loaded assemblies to that map. An
 * AssemblyResolve handler answers failed dependency lookups first from the map, then by searching
 * the directories of plugins resolved so far, which all loader instances share. SetLogger should
 * be called before loading for any messages to be written.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Wtf.Net.Api.Configuration.Plugin;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Logger;

namespace Wtf.Net.Imp.Loader
{
    internal class WtfPluginLoader : IWtfPluginLoader, IDisposable
    {
        #region private fields

        /// <summary>
        /// Optional; every use is null-conditional, so a null logger just means no output.
        /// </summary>
        private ILogger                          m_Logger;
        private readonly IDictionary<string,Assembly> m_AssemblyNameToAssembliesMap;

        // there can be multiple services in the same assembly,
        // but each assembly is loaded only once
        private static readonly ConcurrentBag<string>         AssembliesResolveSearchPaths;
        /// <summary>
        /// Order matters: ResolvePluginDirectory returns the first directory that contains the
        /// file.
        /// </summary>
        private static readonly List<string>                  PluginSearchDirectories;

        #endregion

        #region static methods
        internal static IWtfPluginLoader CreateNew()
        {
            return new WtfPluginLoader();
        }

        #endregion

        #region ctor
        static WtfPluginLoader()
        {
            AssembliesResolveSearchPaths = new ConcurrentBag<string>();
            // Entries may coincide; duplicates only cost an extra File.Exists check.
            PluginSearchDirectories      = new List<string>
            {
                AppDomain.CurrentDomain.BaseDirectory,                                               // 检查程序所在目录
                Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName)),
                Environment.CurrentDirectory                                                         // 检查当前目录
            };
        }

        private WtfPluginLoader()
        {
            // Built from every assembly already in the domain, keyed by simple name; as in
            // CurrentDomainOnAssemblyLoad, the first assembly seen under a name is kept.
            m_AssemblyNameToAssembliesMap = AppDomain.CurrentDomain.GetAssemblies().GroupBy(asm => asm.GetName().Name)
                .ToDictionary(group => group.Key, group => group.First());
        }

        #endregion

        #region IWtfPluginLoader

        public void SetLogger(ILogger logger)
        {
            m_Logger            = logger;
        }

        /// <summary>
        /// An entry that fails at any step is logged and skipped while the others continue;
        /// services created before a failure within the same entry are kept.
        /// </summary>
        public IEnumerable<IWtfService> LoadAllPlugins(WtfPluginConfiguration configuration)
        {
            // A null configuration, null entries or an empty list returns an empty sequence
            // without attaching any handler.
            if (configuration ?.PluginEntries == null
            || !configuration.PluginEntries.Any())
            {
                m_Logger?.Error("Failed to load plugins, plugin configuration is empty.");
                return Enumerable.Empty<IWtfService>();
            }

            var wtfServices = new List<IWtfService>();
            // Attached before any load so that dependencies pulled in by LoadFrom or GetTypes are
            // cached and resolved.
            AppDomain.CurrentDomain.AssemblyLoad   +=  CurrentDomainOnAssemblyLoad;
            AppDomain.CurrentDomain.AssemblyResolve+=  CurrentDomainOnAssemblyResolve;

            foreach (var entry in configuration.PluginEntries)
                try
                {
                    var dllPath = ResolvePluginDirectory(entry.PluginPath);
                    if (string.IsNullOrEmpty(dllPath))
                    {
                        m_Logger?.Error($"Could not resolve loading directory for {entry.PluginPath}");
                        continue;
                    }

                    // The file name is used as the simple name for the cache lookup, e.g.
                    // C:\p\Foo.dll is matched against an assembly named Foo in the map.
                    var assemblyName = Path.GetFileNameWithoutExtension(dllPath);
                    var pluginSearchDirectory = Path.GetDirectoryName(dllPath);
                    if (!string.IsNullOrEmpty(pluginSearchDirectory)
                        && !AssembliesResolveSearchPaths.Contains(pluginSearchDirectory))
                        AssembliesResolveSearchPaths.Add(pluginSearchDirectory);

                    var pluginAssembly = m_AssemblyNameToAssembliesMap.ContainsKey(assemblyName)
                        ? m_AssemblyNameToAssembliesMap[assemblyName]
                        : Assembly.LoadFrom(dllPath);

                    // Only concrete classes implementing IWtfService whose full name is listed in
                    // PluginTypes are created; listed names that match no type are ignored. If a
                    // dependency cannot be loaded, GetTypes throws and the whole entry is skipped.
                    foreach (var type in pluginAssembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && typeof(IWtfService).IsAssignableFrom(t)))
                        if (entry.PluginTypes.Contains(type.FullName))
                        {
                            // try create instance of class
                            m_Logger?.Info($"Going to create instance of {type} type...");
                            // Passing true allows a non-public parameterless constructor; a type
                            // without one throws, which ends that entry.
                            var service = Activator.CreateInstance(type, true) as IWtfService;
                            m_Logger?.Info($"Successfully created instance of {type} type.");
                            wtfServices.Add(service);
                        }
                }
                catch (Exception ex)
                {
                    m_Logger?.Error(ex);
                }

            // From here on, newly loaded assemblies are no longer added to the map.
            AppDomain.CurrentDomain.AssemblyLoad   -=  CurrentDomainOnAssemblyLoad;

            return wtfServices;
        }

        /// <summary>
        /// A rooted path is returned unchecked; a relative one is tried against each search
        /// directory, for example "Plugins\A.dll" under the base directory, and null means it was
        /// found in none.
        /// </summary>
        private string ResolvePluginDirectory(string pluginPath)
        {
            if (Path.IsPathRooted(pluginPath))
            {
                return pluginPath;
            }

            foreach (var searchDirectory in PluginSearchDirectories)
            {
                var path = Path.Combine(searchDirectory, pluginPath);
                if (File.Exists(path)) return path;
            }

            return null;
        }

        #endregion

        #region private methods

        private Assembly CurrentDomainOnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Only the simple name is compared, so a request for any version or culture of Foo is
            // answered with the cached Foo.
            var requiredAssemblyName = new AssemblyName(args.Name).Name;
            m_Logger?.Debug($"Resolve {requiredAssemblyName}....");

            if (m_AssemblyNameToAssembliesMap.ContainsKey(requiredAssemblyName))
            {
                return m_AssemblyNameToAssembliesMap[requiredAssemblyName];
            }

            try
            {
                // Searches a snapshot of the bag so that directories added meanwhile do not
                // disturb the enumeration.
                foreach (var searchDirectory in AssembliesResolveSearchPaths.ToList())
                {
                    var assemblyPath = Directory
                        .GetFiles(searchDirectory, requiredAssemblyName + ".dll", SearchOption.TopDirectoryOnly)
                        .FirstOrDefault();
                    if (!string.IsNullOrEmpty(assemblyPath))
                    {
                        m_Logger?.Debug($"Loading {assemblyPath}");
                        // This load raises AssemblyLoad, which caches the result if that handler
                        // is still attached.
                        return Assembly.LoadFrom(assemblyPath);
                    }
                }
            }
            catch (Exception ex)
            {
                // For example, a directory that no longer exists; returning null lets the runtime
                // report the original load failure.
                m_Logger?.Error(ex);
            }

            return null;
        }

        private void CurrentDomainOnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            var assemblyName = args.LoadedAssembly.GetName().Name;
            // The first assembly seen under a name is kept, matching the constructor.
            if (m_AssemblyNameToAssembliesMap.ContainsKey(assemblyName))
            {
                return;
            }

            m_Logger?.Debug($"Caching {assemblyName}.");
            m_AssemblyNameToAssembliesMap[assemblyName] = args.LoadedAssembly;
        }

        #endregion

        /// <summary>
        /// Only drops the logger, after which all logging is skipped.
        /// </summary>
        public void Dispose()
        {
            m_Logger = null;
        }
    }
}
