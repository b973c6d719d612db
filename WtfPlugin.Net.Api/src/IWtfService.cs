using System;
using WtfPlugin.Net.Api.Service.Context;

namespace WtfPlugin.Net.Api.Service
{

    /// <summary>
    /// A plugin service that the host deploys as an actor; it is disposed when the host stops.
    /// </summary>
    public interface IWtfService : IDisposable
    {

        /// <summary>
        /// Called once the actor exists, before it is deployed; the context stays valid until
        /// Dispose.
        /// </summary>
        void OnServiceBind(IServiceContext serviceContext);

    }

}
