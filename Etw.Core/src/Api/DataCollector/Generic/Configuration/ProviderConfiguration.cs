using System;
using System.Collections.Generic;

namespace Etw.Core.Api.DataCollector.Generic.Configuration
{
    /// <summary>
    /// Defines an ETW provider and its associated data.
    /// </summary>
    public class ProviderConfiguration : IEquatable<ProviderConfiguration>
    {
        /// <summary>
        /// Gets or sets the Guid that identifies the ETW event source.
        /// </summary>
        public Guid ProviderId { get; set; }

        /// <summary>
        /// Gets or sets the path to the manifest file for this provider.
        /// This file describes the types of events this provider is able to capture
        /// and the data associated with each event.
        /// </summary>
        public string ManifestFilePath { get; set; }
        
        /// <summary>
        /// Gets or sets an <see cref="IEnumerable{int}"/> of event identifiers to ignore for this provider.
        /// </summary>
        public IEnumerable<int> EventsToIgnore { get; set; } = Array.Empty<int>();

        /// <summary>
        /// All 64 keyword bits are set by default, so every event keyword is enabled unless the
        /// value is narrowed.
        /// </summary>
        public ulong ProviderKeyWords { get; set; } = 0xFFFFFFFFFFFFFFFF;

        /// <inheritdoc />
        public bool Equals(ProviderConfiguration providerConfiguration)
        {
            if (ReferenceEquals(providerConfiguration, null))
            {
                return false;
            }

            if (ReferenceEquals(this, providerConfiguration))
            {
                return true;
            }

            // Equality rests on ProviderId alone. Configurations with different manifest paths,
            // keywords or ignored events still compare equal.
            if (ProviderId == providerConfiguration.ProviderId)
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object providerConfiguration)
        {
            if (providerConfiguration == null)
            {
                return false;
            }

            // Both operands are typed object here, so this is a reference comparison and does not
            // call back into operator ==.
            if (this == providerConfiguration)
            {
                return true;
            }

            if (providerConfiguration.GetType() != GetType())
            {
                return false;
            }

            return Equals((ProviderConfiguration)providerConfiguration);
        }

        /// <summary>
        /// Only ProviderId is hashed, matching Equals, so configurations act as set members or
        /// dictionary keys per provider.
        /// </summary>
        public override int GetHashCode()
        {
            return ProviderId.GetHashCode();
        }

        public static bool operator ==(ProviderConfiguration firstProviderConfiguration, ProviderConfiguration secondProviderConfiguration)
        {
            return object.Equals(firstProviderConfiguration, secondProviderConfiguration);
        }

        public static bool operator !=(ProviderConfiguration firstProviderConfiguration, ProviderConfiguration secondProviderConfiguration)
        {
            return !object.Equals(firstProviderConfiguration, secondProviderConfiguration);
        }
    }
}
