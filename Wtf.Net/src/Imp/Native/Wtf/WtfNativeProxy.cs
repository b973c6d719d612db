/*
 * Wraps the native adapter library's start and stop calls around one handle. StartWtf stores the
 * handle the runtime returns, checks it, and only then builds a logger that writes through that
 * handle. StopWtf and Dispose stop the runtime through the stored handle, then clear both the
 * handle and Logger. Logger is null until a start succeeds and again after a stop.
 */
using System;
using System.Runtime.InteropServices;
using Wtf.Net.Imp.ErrorHandle;
using Wtf.Net.Imp.Native.Defs;
using Wtf.Net.Imp.Native.Logger.Native;
using Wtf.Net.Imp.Native.Logger.Provider;
using WtfPlugin.Net.Api.Service.Logger;

namespace Wtf.Net.Imp.Native.Wtf
{

    /// <summary>
    /// Starts and stops the native runtime; its logger writes to the runtime's log.
    /// </summary>
    internal class WtfNativeProxy : IWtfNativeProxy
    {

        /// <summary>
        /// Zero means not started or already stopped; StopWtf relies on this to skip the native
        /// stop call.
        /// </summary>
        private IntPtr m_WtfNativeHandle;

        [DllImport(NativeInfoDefs.WtfNativeAdapterDllPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr StartNativeWtf(string wtfConfigFilePath);

        [DllImport(NativeInfoDefs.WtfNativeAdapterDllPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern void StopNativeWtf(IntPtr wtfHandle);

        public ILogger Logger { get; private set; }

        /// <summary>
        /// Throws InvalidOperationException when the runtime does not start.
        /// </summary>
        public IntPtr StartWtf(string wtfConfigFilePath)
        {
            m_WtfNativeHandle = StartNativeWtf(wtfConfigFilePath);
            ErrorHandleImp.ThrowIfInvalidHandle<InvalidOperationException>(m_WtfNativeHandle,
                $"Failed to start the native runtime with {wtfConfigFilePath}.");
            // The logger is built only after the handle check passes, so a start that throws
            // leaves Logger as it was.
            Logger = new NativeLoggerProxy(new NativeLogger(new NativeLoggerProviderFromWtf(m_WtfNativeHandle)));
            return m_WtfNativeHandle;
        }

        public void StopWtf()
        {
            if (m_WtfNativeHandle == IntPtr.Zero)
            {
                return;
            }

            StopNativeWtf(m_WtfNativeHandle);
            // Zeroing the handle makes a second StopWtf or Dispose return early instead of passing
            // a stopped handle to the native stop call.
            m_WtfNativeHandle = IntPtr.Zero;
            Logger = null;
        }

        public void Dispose()
        {
            // Dispose only stops the runtime, so calling it after StopWtf does nothing more.
            StopWtf();
        }

    }

}
