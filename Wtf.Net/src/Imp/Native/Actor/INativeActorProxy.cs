/*
 * Combines publishing, subscribing and disposal with one call that deploys the wrapped service.
 */
using System;
using WtfPlugin.Net.Api.Service.Events.Publisher;
using WtfPlugin.Net.Api.Service.Events.Subscriber;

namespace Wtf.Net.Imp.Native.Actor
{

    internal interface INativeActorProxy : IPublisher, ISubscriber, IDisposable
    {

        void DeployWtfService();

    }

}
