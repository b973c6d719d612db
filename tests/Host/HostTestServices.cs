/*
 * Defines two test services for the host. HostTest exposes endpoints that take an object or a
 * string, return a value or nothing, or throw, and it collects notes from calls and from events on
 * its channel. HostTestCaller reaches HostTest only through the service provider's proxy and
 * publishes on HostTest's channel. The notes list lives as long as the service instance, so what
 * one request writes is seen by later requests to the same host.
 */
using System;
using System.Collections.Generic;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;
using WtfPlugin.Net.Api.Service.Events.Publisher.Data;
using WtfPlugin.Net.Api.Service.Events.Subscriber.Attributes;
using WtfPlugin.Net.Api.Service.Provider.Configuration;
using WtfPlugin.Net.Api.Service.Proxy.Data;

namespace WtfBox.Net.Tests.Host
{

    /// <summary>
    /// Request body for add, relay, announce and the channel event; A and B are read from JSON such
    /// as {"A":2,"B":3}.
    /// </summary>
    internal class Terms
    {

        public int A { get; set; }

        public int B { get; set; }

    }

    /// <summary>
    /// Test plug-in service: one endpoint of each of the four shapes, one that throws, and a
    /// subscription. Notes record what reached it.
    /// </summary>
    [ServiceBinding("HostTest")]
    internal class HostTestService : IWtfService
    {

        internal const string Channel = "host_test_channel";

        /// <summary>
        /// Not synchronized: the tests await each request before sending the next.
        /// </summary>
        private readonly List<string> m_Notes = new();

        public void OnServiceBind(IServiceContext serviceContext)
        {
        }

        public void Dispose()
        {
        }

        [ServiceEndPointUrl("add")]
        internal int Add(Terms terms) => terms.A + terms.B;

        [ServiceEndPointUrl("note")]
        internal void Note(string text) => m_Notes.Add(text);

        /// <summary>
        /// Returns the live list rather than a copy; the gateway serializes it as the answer, for
        /// example ["first"].
        /// </summary>
        [ServiceEndPointUrl("notes")]
        internal List<string> Notes() => m_Notes;

        [ServiceEndPointUrl("forget")]
        internal void Forget() => m_Notes.Clear();

        /// <summary>
        /// The exception's message reaches the HTTP answer with status 500, as WtfHostTests checks.
        /// </summary>
        [ServiceEndPointUrl("fail")]
        internal int Fail(string text) => throw new InvalidOperationException($"failed on {text}");

        /// <summary>
        /// For {"A":1,"B":2} the note is "event 3".
        /// </summary>
        [SubscribeChannel(Channel)]
        internal void OnEvent(Terms terms) => m_Notes.Add($"event {terms.A + terms.B}");

    }

    /// <summary>
    /// Test plug-in service that reaches HostTest through its proxy and publishes on its channel.
    /// </summary>
    [ServiceBinding("HostTestCaller")]
    internal class HostTestCallerService : IWtfService
    {

        private IServiceContext m_ServiceContext;

        /// <summary>
        /// Keeps the context for the proxy and the publisher; Relay and Announce use it, so binding
        /// must come first.
        /// </summary>
        public void OnServiceBind(IServiceContext serviceContext)
        {
            m_ServiceContext = serviceContext;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Notes the call with the no-reply form, then adds by both reply forms.
        /// </summary>
        [ServiceEndPointUrl("relay")]
        internal int Relay(Terms terms)
        {
            var configuration = new ServiceProviderConfiguration { ServiceName = "HostTest", ServiceResolveTimeOut = TimeSpan.FromSeconds(1) };
            var proxy = m_ServiceContext.ServiceProvider.GetService(ref configuration);

            // The note reaches HostTest as a JSON string, so notes later shows it with its quotes
            // escaped.
            proxy.Call("note", $"relayed {terms.A}");
            var byUrl = proxy.Call<int, Terms>("add", terms);
            var byCallData = proxy.Call<int, Terms>(new CallData { EndPointUrl = "add", CallTimeOut = TimeSpan.FromSeconds(1) }, terms);
            // For A=2 and B=3 each add returns 5, so relay answers 10.
            return byUrl.Data + byCallData.Data;
        }

        [ServiceEndPointUrl("announce")]
        internal void Announce(Terms terms)
        {
            m_ServiceContext.Publisher.PublishEvent(new PublishEventData<Terms> { EventChannelName = HostTestService.Channel, Data = terms });
        }

    }

}
