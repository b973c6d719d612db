using WtfPlugin.Net.Api.Service.Events.Publisher;
using WtfPlugin.Net.Api.Service.Events.Subscriber;
using WtfPlugin.Net.Api.Service.Logger;
using WtfPlugin.Net.Api.Service.Provider;

namespace WtfPlugin.Net.Api.Service.Context
{

    /// <summary>
    /// What the host hands a service when it binds it.
    /// </summary>
    public interface IServiceContext
    {

        ILogger Logger { get; }

        IWtfServiceProvider ServiceProvider { get; }

        IPublisher Publisher { get; }

        ISubscriber Subscriber { get; }

        IServiceContainer ServiceContainer { get; }

    }

}
