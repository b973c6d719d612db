/*
 * Starts the native runtime from a configuration file, loads the configured plugins and deploys
 * each returned service as a native actor, then tears all of it down in Stop. Start and Stop share
 * a lock and the IsInitialized flag, so a Start after a successful Start does nothing, and Stop
 * does nothing unless the host is started. Start subscribes to AppDomain unload so that an
 * unloading domain stops a running host, and Stop removes that subscription. A failing deployment
 * is logged and skipped, while an exception anywhere else in Start runs Stop and is then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using Wtf.Net.Api.Configuration.Plugin;
using Wtf.Net.Api.Configuration.Wtf;
using Wtf.Net.Imp.Loader;
using Wtf.Net.Imp.Native.Actor;
using Wtf.Net.Imp.Native.Wtf;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Logger;
using Trace = System.Diagnostics.Trace;

namespace Wtf.Net.Api.Host
{

    public class WtfHost : IWtfHost
    {

        /// <summary>
        /// The lock is static, so every WtfHost in the process runs Start and Stop one at a time on
        /// it, though each instance keeps its own IsInitialized flag.
        /// </summary>
        private static readonly object SyncObject = new();

        private bool IsInitialized;

        /// <summary>
        /// Holds only proxies whose deployment succeeded; Stop disposes and clears them.
        /// </summary>
        private readonly List<INativeActorProxy> m_NativeActorProxies;

        private readonly IWtfNativeProxy m_NativeProxy;
        private readonly WtfFileConfiguration m_WtfFileConfiguration;
        private readonly WtfPluginConfiguration m_PluginConfiguration;
        private readonly IWtfPluginLoader m_PluginLoader;

        public static IWtfHost CreateNew(
            WtfFileConfiguration wtfFileConfiguration,
            WtfPluginConfiguration pluginConfiguration)
        {
            // The public overload supplies the default plugin loader and native proxy, and the
            // internal overload lets others be passed in.
            return CreateNew(wtfFileConfiguration, pluginConfiguration, WtfPluginLoader.CreateNew(),
                new WtfNativeProxy());
        }

        internal static IWtfHost CreateNew(
            WtfFileConfiguration wtfFileConfiguration,
            WtfPluginConfiguration pluginConfiguration,
            IWtfPluginLoader pluginLoader,
            IWtfNativeProxy wtfNativeProxy)
        {
            return new WtfHost(wtfFileConfiguration, pluginConfiguration, pluginLoader, wtfNativeProxy);
        }

        internal WtfHost(
            WtfFileConfiguration wtfFileConfiguration,
            WtfPluginConfiguration pluginConfiguration,
            IWtfPluginLoader pluginLoader,
            IWtfNativeProxy wtfNativeProxy)
        {
            m_NativeProxy = wtfNativeProxy;
            m_WtfFileConfiguration = wtfFileConfiguration;
            m_PluginConfiguration = pluginConfiguration;
            m_PluginLoader = pluginLoader;
            m_NativeActorProxies = new List<INativeActorProxy>();
            IsInitialized = false;
        }

        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        public void Start()
        {
            lock (SyncObject)
            {
                try
                {
                    if (IsInitialized)
                    {
                        return;
                    }

                    // Balanced by the unsubscribe in Stop; while the host is started, an unload of
                    // the domain calls Stop.
                    AppDomain.CurrentDomain.DomainUnload += CurrentAppDomainUnload;

                    // The returned handle is passed to each actor proxy created below.
                    var wtfNativeHandle = m_NativeProxy.StartWtf(m_WtfFileConfiguration.ConfigFilePath);

                    // The logger is read from the native proxy after StartWtf returns, and the
                    // same logger is handed to each actor proxy.
                    m_PluginLoader.SetLogger(m_NativeProxy.Logger);
                    // ToList runs the whole loading sequence before any deployment begins.
                    // DeploySafe catches its own errors, so one failing service does not stop the
                    // rest from deploying.
                    m_PluginLoader.LoadAllPlugins(m_PluginConfiguration)
                        .ToList()
                        .ForEach(service => DeploySafe(wtfNativeHandle, service, m_NativeProxy.Logger));

                    // Reached only if the runtime started and every plugin was loaded.
                    IsInitialized = true;
                }
                catch (Exception e)
                {
                    // Written to Trace, which needs no native logger, before cleanup and the
                    // rethrow.
                    Trace.WriteLine(e);
                    // Whatever started before the exception is undone as Stop undoes a running
                    // host, which needs the flag set.
                    IsInitialized = true;
                    Stop();
                    // A bare throw rethrows the original exception with its stack trace after
                    // cleanup.
                    throw;
                }
            }
        }

        public void Stop()
        {
            lock (SyncObject)
            {
                if (!IsInitialized)
                {
                    return;
                }

                // The plugin loader is disposed first, then each deployed actor proxy, and the
                // native runtime is stopped last, after everything created on it.
                DisposeSafe(m_PluginLoader);
                m_NativeActorProxies.ForEach(DisposeSafe);
                // Cleared so that a later Start begins with an empty list.
                m_NativeActorProxies.Clear();

                m_NativeProxy.StopWtf();

                AppDomain.CurrentDomain.DomainUnload -= CurrentAppDomainUnload;

                IsInitialized = false;
            }
        }

        /// <summary>
        /// Adds a proxy only after its deployment succeeds, so Stop disposes only deployed actors;
        /// a proxy whose deployment fails is disposed here.
        /// </summary>
        private void DeploySafe(IntPtr wtfNativeHandle, IWtfService wtfService, ILogger logger)
        {
            INativeActorProxy actorProxy = null;
            try
            {
                actorProxy = NativeActorProxy.CreateNew(wtfNativeHandle, wtfService, logger);

                actorProxy.DeployWtfService();

                m_NativeActorProxies.Add(actorProxy);
            }
            catch (Exception e)
            {
                m_NativeProxy.Logger?.Error(e);
                // actorProxy is still null here when CreateNew threw.
                DisposeSafe(actorProxy);
            }
        }

        private void DisposeSafe(IDisposable disposable)
        {
            // A using block skips Dispose on null, so callers may pass null; an exception thrown
            // by Dispose still propagates to the caller.
            using (disposable)
            {
            }
        }

        private void CurrentAppDomainUnload(object sender, EventArgs args)
        {
            // Stop repeats this check under the lock.
            if (IsInitialized)
            {
                Stop();
            }
        }

    }

}
