using WtfPlugin.Net.Api.Service.Provider.Configuration;
using WtfPlugin.Net.Api.Service.Proxy;

namespace WtfPlugin.Net.Api.Service.Provider
{

    public interface IWtfServiceProvider
    {

        /// <summary>
        /// Returns null when the service is not deployed within the timeout.
        /// </summary>
        IWtfServiceProxy GetService(ref ServiceProviderConfiguration configuration);

        TRetType GetService<TRetType>(string serviceName) where TRetType : class;

    }

}
