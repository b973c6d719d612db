using System;

namespace WtfPlugin.Net.Api.Service.Provider.Configuration
{

    /// <summary>
    /// Which service to resolve and how long to wait until it is deployed.
    /// </summary>
    public struct ServiceProviderConfiguration
    {

        public string ServiceName { get; set; }

        public TimeSpan ServiceResolveTimeOut { get; set; }

    }

}
