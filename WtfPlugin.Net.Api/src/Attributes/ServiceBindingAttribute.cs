using System;

namespace WtfPlugin.Net.Api.Service.Attributes
{

    /// <summary>
    /// Names the actor that a service class is deployed as.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ServiceBindingAttribute : Attribute
    {

        public string ServiceName { get; }

        public ServiceBindingAttribute(string serviceName)
        {
            ServiceName = serviceName;
        }

    }

}
