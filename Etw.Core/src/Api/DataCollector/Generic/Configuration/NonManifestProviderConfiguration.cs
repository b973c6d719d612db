namespace Etw.Core.Api.DataCollector.Generic.Configuration
{
    /// <summary>
    /// Defines an ETW provider whose events are collected raw, without a manifest.
    /// </summary>
    public class NonManifestProviderConfiguration : ProviderConfiguration
    {
    }
}
