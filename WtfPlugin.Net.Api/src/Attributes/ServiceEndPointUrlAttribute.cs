using System;

namespace WtfPlugin.Net.Api.Service.Attributes
{

    /// <summary>
    /// Exposes a method with zero or one parameter as the endpoint of that name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServiceEndPointUrlAttribute : Attribute
    {

        public string EndPointUrl { get; }

        public ServiceEndPointUrlAttribute(string endPointUrl)
        {
            EndPointUrl = endPointUrl;
        }

    }

}
