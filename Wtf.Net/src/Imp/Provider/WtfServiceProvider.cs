/*
 * Resolves a named service through the native adapter for one actor handle and wraps the returned
 * native proxy handle in a WtfServiceProxy. The generic lookup by name throws
 * NotSupportedException.
 */
namespace Wtf.Net.Imp.Provider
{
    using System;
    using System.Runtime.InteropServices;
    using WtfPlugin.Net.Api.Service.Proxy;
    using WtfPlugin.Net.Api.Service.Provider;
    using WtfPlugin.Net.Api.Service.Provider.Configuration;
    using Imp.Proxy;
    using Native.Defs;

    internal class WtfServiceProvider : IWtfServiceProvider
    {
        private readonly IntPtr m_ActorHandle;

        [DllImport(NativeInfoDefs.WtfNativeAdapterDllPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GetServiceProxy(IntPtr actorHandle, string serviceName, double serviceResolveTimeOut);

        internal WtfServiceProvider(IntPtr actorHandle)
        {
            m_ActorHandle = actorHandle;
        }

        public IWtfServiceProxy GetService(ref ServiceProviderConfiguration configuration)
        {
            // The timeout is passed as milliseconds in a double, so a TimeSpan of 1.5 seconds
            // becomes 1500.0.
            IntPtr serviceProxyHandle = GetServiceProxy(m_ActorHandle, configuration.ServiceName,
                configuration.ServiceResolveTimeOut.TotalMilliseconds);
            // Callers must check for null, because a zero handle from the native side yields no
            // proxy object.
            if (serviceProxyHandle == IntPtr.Zero)
            {
                return null;
            }

            return new WtfServiceProxy(serviceProxyHandle);
        }

        public TRetType GetService<TRetType>(string serviceName) where TRetType : class
        {
            throw new NotSupportedException();
        }
    }
}
