using System.Collections.Generic;

namespace Etw.Core.Api.DataCollector.Generic.Configuration
{
    /// <summary>
    /// Provides basic configuration.
    /// </summary>
    public abstract class GenericDataConfiguration
    {
        /// <summary>
        /// Gets or sets the collection of <see cref="ProviderConfiguration"/>.
        /// </summary>
        public IEnumerable<ProviderConfiguration> ProvidersConfiguration
        {
            // The real-time collector factory rejects a null or empty collection here.
            get;
            set;
        }

        /// <summary>
        /// Gets the session configuration.
        /// </summary>
        public SessionConfiguration SessionConfiguration { get; } = new SessionConfiguration();
    }
}
