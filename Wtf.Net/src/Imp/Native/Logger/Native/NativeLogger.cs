/*
 * Sends debug, info and error text to a native logger through three native entry points. Each
 * public method hands its entry point to one shared routine. That routine asks the injected
 * provider for the native logger pointer on every call, skips empty text and a zero pointer, and
 * catches any failure so that logging never throws to the caller.
 */
namespace Wtf.Net.Imp.Native.Logger.Native
{
    using Defs;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Security;

    [SuppressMessage("ReSharper", "UnusedType.Global")]
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
    [SuppressMessage("ReSharper", "ClassWithVirtualMembersNeverInherited.Global")]
    internal sealed class NativeLogger : INativeLogger
    {
        /// <summary>
        /// Source of the native logger pointer; it is asked again for each message rather than
        /// cached.
        /// </summary>
        private readonly Provider.INativeLoggerProvider m_NativeLoggerProvider;

        /// <summary>
        /// The string argument is marshalled with the DllImport default ANSI character set.
        /// </summary>
        [DllImport(NativeInfoDefs.WtfNativeAdapterDllPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern void DebugMessage(IntPtr loggerHandle, string message);

        [DllImport(NativeInfoDefs.WtfNativeAdapterDllPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern void InfoMessage(IntPtr loggerHandle, string message);

        [DllImport(NativeInfoDefs.WtfNativeAdapterDllPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern void ErrorMessage(IntPtr loggerHandle, string message);

        internal NativeLogger(Provider.INativeLoggerProvider nativeLoggerProvider)
        {
            m_NativeLoggerProvider = nativeLoggerProvider;
        }

        /// <summary>
        /// Permits to write a message in the native log file.
        /// </summary>
        /// <param name="message"><see cref="string" /> containing message.</param>
        public void Debug(string message)
        {
            // The extern method group converts to Action<IntPtr, string>, so all three levels
            // share one path.
            LogMessage(DebugMessage, message);
        }

        /// <summary>
        /// Permits to write a message in the native log file.
        /// </summary>
        /// <param name="message"><see cref="string" /> containing message.</param>
        public void Info(string message)
        {
            LogMessage(InfoMessage, message);
        }

        /// <summary>
        /// Permits to write a message in the native log file.
        /// </summary>
        /// <param name="message"><see cref="string" /> containing message.</param>
        public void Error(string message)
        {
            LogMessage(ErrorMessage, message);
        }

        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        private void LogMessage(Action<IntPtr, string> loggerAction, string message)
        {
            // Null or empty text, which ControlMessage formatting can return, is dropped before
            // any native call.
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            // HandleProcessCorruptedStateExceptions lets the empty catch below also receive native
            // faults such as access violations on .NET Framework, so a failing native call just
            // drops the message.
            try
            {
                IntPtr nativeLoggerPtr = m_NativeLoggerProvider.GetNativeLogger();

                if (nativeLoggerPtr == IntPtr.Zero)
                {
                    return;
                }

                loggerAction(nativeLoggerPtr, message);
            }
            catch
            {
            }
        }

    }
}
