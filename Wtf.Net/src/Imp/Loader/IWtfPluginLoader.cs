/*
 * Declares a disposable plugin loader. WtfHost sets its logger, loads every service from the
 * plugin configuration, and disposes the loader in Stop.
 */
using System;
using System.Collections.Generic;
using Wtf.Net.Api.Configuration.Plugin;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Logger;

namespace Wtf.Net.Imp.Loader
{

    internal interface IWtfPluginLoader : IDisposable
    {

        void SetLogger(ILogger logger);

        IEnumerable<IWtfService> LoadAllPlugins(WtfPluginConfiguration configuration);

    }

}
