// Stand-in for DynamicTraceEventParser and ProviderManifest (Microsoft.Diagnostics.Tracing.Parsers, package
// Microsoft.Diagnostics.Tracing.TraceEvent), compiled where ETW does not exist. A manifest gives its provider's guid;
// the parser raises the source's events of the providers added to it (provider name: the guid; event name:
// "EventID(<id>)"). Payload fields are not decoded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Diagnostics.Tracing.Parsers
{
    internal class ProviderManifest
    {
        private readonly XElement m_Provider;

        public ProviderManifest(string manifestFilePath)
        {
            m_Provider = XDocument.Load(manifestFilePath).Descendants().FirstOrDefault(element => element.Name.LocalName == "provider");
        }

        internal Guid Guid => Guid.Parse((string)m_Provider?.Attribute("guid") ?? throw new FormatException("The manifest declares no provider guid."));

        public void ValidateManifest() => _ = Guid;
    }

    internal class DynamicTraceEventParser
    {
        private readonly HashSet<Guid> m_Providers = new HashSet<Guid>();

        public DynamicTraceEventParser(ETWTraceEventSource source) => source.AllEvents += traceEvent =>
        {
            if (m_Providers.Contains(traceEvent.ProviderGuid))
                All?.Invoke(traceEvent);
        };

        public event Action<TraceEvent> All;

        public void AddDynamicProvider(ProviderManifest providerManifest, bool noThrowOnError) => m_Providers.Add(providerManifest.Guid);

        public void AddCallbackForProviderEvents(Func<string, string, EventFilterResponse> eventsToObserve, Action<TraceEvent> callback) => All += traceEvent =>
        {
            if (eventsToObserve(traceEvent.ProviderGuid.ToString(), $"EventID({traceEvent.ID})") == EventFilterResponse.AcceptEvent)
                callback(traceEvent);
        };
    }
}
