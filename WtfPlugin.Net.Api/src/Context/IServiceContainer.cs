using System.Collections.Generic;

namespace WtfPlugin.Net.Api.Service.Context
{

    /// <summary>
    /// The services deployed in this host, for in-process lookups by type.
    /// </summary>
    public interface IServiceContainer
    {

        IEnumerable<T> GetAllServicesByType<T>() where T : class;

    }

}
