namespace Etw.Core.Api.DataCollector.Generic.Configuration
{
    /// <summary>
    /// Defines a manifest based ETW provider; its events are decoded through <see cref="ProviderConfiguration.ManifestFilePath"/> when that file exists.
    /// </summary>
    public class ManifestProviderConfiguration : ProviderConfiguration
    {
    }
}
