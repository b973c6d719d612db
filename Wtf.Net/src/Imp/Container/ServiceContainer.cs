/*
 * Keeps each added service with a rising order number, so that lookups by type return services in
 * the order they were added. The concurrent dictionary and the Interlocked counter let calls come
 * from several threads.
 */
using System.Collections.Concurrent;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Context;

namespace Wtf.Net.Imp.Container
{

    /// <summary>
    /// The services deployed on the process's one native runtime, in the order they were
    /// deployed.
    /// </summary>
    internal class ServiceContainer : IServiceContainer
    {

        internal static readonly ServiceContainer Instance = new();

        private readonly ConcurrentDictionary<IWtfService, long> m_Services = new();

        private long m_NextOrder;

        internal void Add(IWtfService wtfService)
        {
            // Adding a service that is already present gives it a new, later number, which moves
            // it to the end.
            m_Services[wtfService] = Interlocked.Increment(ref m_NextOrder);
        }

        internal void Remove(IWtfService wtfService)
        {
            m_Services.TryRemove(wtfService, out _);
        }

        public IEnumerable<T> GetAllServicesByType<T>() where T : class
        {
            // ToList returns a snapshot, so later adds or removes do not change a list that has
            // already been returned.
            return m_Services.OrderBy(service => service.Value).Select(service => service.Key).OfType<T>().ToList();
        }

    }

}
