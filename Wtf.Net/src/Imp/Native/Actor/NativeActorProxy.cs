/*
 * Wraps one service in a native actor. DeployWtfService builds the service's callbacks, creates
 * the actor, and registers each callback under its endpoint or channel name. It then binds the
 * service to a context whose logger, service provider and publisher go through the actor, deploys
 * the actor, and lists the service in ServiceContainer. PublishEvent sends serialized event data
 * through the actor while it exists. Dispose unlists and disposes the service before releasing the
 * actor. The actor handle is zero before deployment and after disposal, and PublishEvent and
 * Dispose check for that.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Wtf.Net.Imp.Container;
using Wtf.Net.Imp.Context;
using Wtf.Net.Imp.ErrorHandle;
using Wtf.Net.Imp.Handlers;
using Wtf.Net.Imp.Native.Data;
using Wtf.Net.Imp.Native.Defs;
using Wtf.Net.Imp.Native.Logger.Native;
using Wtf.Net.Imp.Native.Logger.Provider;
using Wtf.Net.Imp.Provider;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Events.Publisher.Data;
using WtfPlugin.Net.Api.Service.Logger;

namespace Wtf.Net.Imp.Native.Actor
{

    /// <summary>
    /// Deploys one service as a native actor: its endpoints and channel subscriptions become the
    /// actor's callbacks, and events it publishes go out through the actor.
    /// </summary>
    internal class NativeActorProxy : INativeActorProxy
    {

        #region Native imports

        [DllImport(NativeInfoDefs.WtfNativeAdapterDllPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CreateNativeActor(IntPtr wtfHandle, string actorName);

        [DllImport(NativeInfoDefs.WtfNativeAdapterDllPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern void AddInvokeCallBack(IntPtr actorHandle, string endPointUrl, InvokeCallBack callBack);

        [DllImport(NativeInfoDefs.WtfNativeAdapterDllPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern void AddInvokeVoidReturnCallBack(IntPtr actorHandle, string endPointUrl, InvokeVoidReturnCallBack callBack);

        [DllImport(NativeInfoDefs.WtfNativeAdapterDllPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern void AddInvokeVoidParamCallBack(IntPtr actorHandle, string endPointUrl, InvokeVoidParamCallBack callBack);

        [DllImport(NativeInfoDefs.WtfNativeAdapterDllPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern void AddInvokeVoidReturnAndVoidParamCallBack(IntPtr actorHandle, string endPointUrl, InvokeVoidReturnAndVoidParamCallBack callBack);

        [DllImport(NativeInfoDefs.WtfNativeAdapterDllPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern void AddEventsInvokeCallBack(IntPtr actorHandle, string channelName, InvokeCallBack callBack);

        [DllImport(NativeInfoDefs.WtfNativeAdapterDllPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern void AddEventsInvokeVoidReturnCallBack(IntPtr actorHandle, string channelName, InvokeVoidReturnCallBack callBack);

        [DllImport(NativeInfoDefs.WtfNativeAdapterDllPath, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeployNativeActor(IntPtr actorHandle);

        [DllImport(NativeInfoDefs.WtfNativeAdapterDllPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern void PublishEvent(IntPtr actorHandle, string channelName, string message);

        [DllImport(NativeInfoDefs.WtfNativeAdapterDllPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern void DisposeNativeActor(IntPtr actorHandle);

        #endregion

        #region Private fields

        private readonly IntPtr m_WtfNativeHandle;
        private readonly IWtfService m_WtfService;
        private readonly ILogger m_Logger;
        /// <summary>
        /// Zero until DeployWtfService creates the actor, and zero again once Dispose releases it.
        /// </summary>
        private IntPtr m_ActorHandle;

        /// <summary>
        /// Holds the callback delegates for as long as the native actor may call them.
        /// </summary>
        private NativeActorData m_NativeActorData;

        #endregion

        /// <summary>
        /// Only stores its arguments; no native call is made until DeployWtfService.
        /// </summary>
        internal static INativeActorProxy CreateNew(IntPtr wtfNativeHandle, IWtfService wtfService, ILogger logger)
        {
            return new NativeActorProxy(wtfNativeHandle, wtfService, logger);
        }

        private NativeActorProxy(IntPtr wtfNativeHandle, IWtfService wtfService, ILogger logger)
        {
            m_WtfNativeHandle = wtfNativeHandle;
            m_WtfService = wtfService;
            m_Logger = logger;
        }

        /// <summary>
        /// Binds the service before deploying it, so it is resolvable by others only once bound.
        /// Throws InvalidOperationException when the actor cannot be created or deployed.
        /// </summary>
        public void DeployWtfService()
        {
            // The actor name and the callback lists are derived from the service here, once per
            // deployment.
            m_NativeActorData = WtfServiceHandlersProvider.CreateNew(m_Logger).GetNativeActorDataFromWtfService(m_WtfService);

            m_ActorHandle = CreateNativeActor(m_WtfNativeHandle, m_NativeActorData.ActorName);
            // Stops before any callback is registered when the native side returns an invalid
            // handle.
            ErrorHandleImp.ThrowIfInvalidHandle<InvalidOperationException>(m_ActorHandle,
                $"Failed to create actor {m_NativeActorData.ActorName}.");

            // Each list pairs a name with a delegate. The four invoke kinds are keyed by endpoint
            // URL and the two events kinds by channel name, as the native signatures take them.
            // All of them are added before the actor is deployed.
            Register(m_NativeActorData.InvokeCallBacks, AddInvokeCallBack);
            Register(m_NativeActorData.InvokeVoidReturnCallBacks, AddInvokeVoidReturnCallBack);
            Register(m_NativeActorData.InvokeVoidParamCallBacks, AddInvokeVoidParamCallBack);
            Register(m_NativeActorData.InvokeVoidReturnAndVoidParamCallBacks, AddInvokeVoidReturnAndVoidParamCallBack);
            Register(m_NativeActorData.EventsInvokeCallBacks, AddEventsInvokeCallBack);
            Register(m_NativeActorData.EventsInvokeVoidReturnCallBacks, AddEventsInvokeVoidReturnCallBack);

            // Binding happens before deployment, so the service can set itself up with a logger
            // and a service provider that already use the actor handle. Publisher and Subscriber
            // are this proxy.
            m_WtfService.OnServiceBind(new ServiceContext
            {
                Logger = new NativeLoggerProxy(new NativeLogger(new NativeLoggerProviderFromNativeActor(m_ActorHandle))),
                ServiceProvider = new WtfServiceProvider(m_ActorHandle),
                Publisher = this,
                Subscriber = this,
                ServiceContainer = ServiceContainer.Instance
            });

            // On a failed deploy the service stays bound but is never added to ServiceContainer,
            // and the handle stays set, so Dispose still releases the actor.
            if (!DeployNativeActor(m_ActorHandle))
            {
                ErrorHandleImp.Throw<InvalidOperationException>($"Failed to deploy actor {m_NativeActorData.ActorName}.");
            }

            // Added only after a successful deploy, so this proxy never lists a service whose
            // actor failed to deploy.
            ServiceContainer.Instance.Add(m_WtfService);
        }

        public void PublishEvent<TEventDataType>(PublishEventData<TEventDataType> publishEventData)
        {
            // A task of the service may outlive its disposed actor: it has nothing to publish on.
            if (m_ActorHandle == IntPtr.Zero)
            {
                return;
            }

            // The data is serialized to JSON with Newtonsoft's default settings and sent on the
            // named channel.
            PublishEvent(m_ActorHandle, publishEventData.EventChannelName, JsonConvert.SerializeObject(publishEventData.Data));
        }

        /// <summary>
        /// The service is disposed first, while its actor can still log.
        /// </summary>
        public void Dispose()
        {
            // Unlisting first stops ServiceContainer lookups from returning the service while it
            // is being disposed. These two steps run even if the service was never deployed.
            ServiceContainer.Instance.Remove(m_WtfService);
            m_WtfService.Dispose();

            if (m_ActorHandle == IntPtr.Zero)
            {
                return;
            }

            DisposeNativeActor(m_ActorHandle);
            // Clearing the handle makes a second Dispose, and any later PublishEvent, skip the
            // native calls.
            m_ActorHandle = IntPtr.Zero;
        }

        private void Register<TCallBack>(IEnumerable<Tuple<string, TCallBack>> callBacks,
            Action<IntPtr, string, TCallBack> addCallBack)
        {
            // Uses m_ActorHandle, so it must run after CreateNativeActor has set it.
            foreach (var (name, callBack) in callBacks)
            {
                addCallBack(m_ActorHandle, name, callBack);
            }
        }

    }

}
