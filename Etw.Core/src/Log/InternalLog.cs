/*
 * Broadcasts debug, trace and error messages to every registered listener, held in a process-wide
 * concurrent bag.
 */
using Etw.Core.Api.Log.Listener;
using System.Collections.Concurrent;
using System.Linq;

namespace Etw.Core.Log
{
    internal static class InternalLog
    {
        private static readonly ConcurrentBag<ILogListener> LogListeners;

        static InternalLog()
        {
            LogListeners = new ConcurrentBag<ILogListener>();
        }

        internal static void AddLogListener(ILogListener logListener)
        {
            // Nothing prevents duplicates, so a listener added twice receives each message twice.
            LogListeners.Add(logListener);
        }

        internal static void LogDebug(string message)
        {
            // ToList takes a snapshot of the bag. Because ConcurrentBag is unordered, listeners
            // are not called in the order they were added.
            LogListeners.ToList().ForEach(logListener => logListener.OnDebugLog(message));
        }

        internal static void LogTrace(string message)
        {
            LogListeners.ToList().ForEach(logListener => logListener.OnTraceLog(message));
        }

        internal static void LogError(string message)
        {
            LogListeners.ToList().ForEach(logListener => logListener.OnErrorLog(message));
        }
    }
}
