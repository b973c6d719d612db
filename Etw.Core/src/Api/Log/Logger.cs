/*
 * Forwards log listener registration from the public API to InternalLog.
 */
using Etw.Core.Api.Log.Listener;
using Etw.Core.Log;

namespace Etw.Core.Api.Log 
{
    public static class Logger
    {
        public static void AddLogListener(ILogListener logListener)
        {
            InternalLog.AddLogListener(logListener);
        }
    }
}
