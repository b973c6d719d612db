/*
 * Bundles the logger, service provider, publisher, subscriber and service container given to a
 * service; the internal setters let only this assembly fill them in after construction.
 */
using WtfPlugin.Net.Api.Service.Context;
using WtfPlugin.Net.Api.Service.Events.Publisher;
using WtfPlugin.Net.Api.Service.Events.Subscriber;
using WtfPlugin.Net.Api.Service.Logger;
using WtfPlugin.Net.Api.Service.Provider;

namespace Wtf.Net.Imp.Context
{

    internal class ServiceContext : IServiceContext
    {

        public ILogger Logger { get; internal set; }

        public IWtfServiceProvider ServiceProvider { get; internal set; }

        public IPublisher Publisher { get; internal set; }

        public ISubscriber Subscriber { get; internal set; }

        public IServiceContainer ServiceContainer { get; internal set; }

    }

}
