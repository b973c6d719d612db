/*
 * Adapts the Etw.Core log listener interface to the plugin's ILogger, so library log output lands
 * in the service's own log. Debug messages go to Debug, trace messages to Info, and error messages
 * to Error, each passing the same fixed second argument.
 */
using Etw.Core.Api.Log.Listener;

using WtfPlugin.Net.Api.Service.Logger;

namespace Prinerel.Plugin.Net.EtwCoreLogger
{
    internal class EtwCoreLoggerProxy : ILogListener
    {
        private readonly ILogger m_Logger;

        internal EtwCoreLoggerProxy(ILogger logger)
            => this.m_Logger = logger;

        public void OnDebugLog(string message)
            => m_Logger.Debug(message, 3);

        public void OnTraceLog(string message)
            => m_Logger.Info(message, 3);

        public void OnErrorLog(string message)
            => m_Logger.Error(message, 3);
    }
}
