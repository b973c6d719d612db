/*
 * Supplies the native logger pointer from a Wtf handle instead of an actor handle. Like the
 * actor-based provider, it returns IntPtr.Zero when the native lookup throws, so NativeLogger
 * skips the message.
 */
namespace Wtf.Net.Imp.Native.Logger.Provider
{
    using Defs;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Security;

    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
    [SuppressMessage("ReSharper", "ClassWithVirtualMembersNeverInherited.Global")]
    [SuppressMessage("ReSharper", "UnusedType.Global")]
    internal class NativeLoggerProviderFromWtf : NativeLoggerProviderBase
    {
        [DllImport(NativeInfoDefs.WtfNativeAdapterDllPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GetNativeLoggerFromWtf(IntPtr wtfHandle);

        internal NativeLoggerProviderFromWtf(IntPtr wtfHandle) : base(wtfHandle)
        {
        }

        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        public override IntPtr GetNativeLogger()
        {
            try
            {
                // The stored handle is passed unchanged on every call, and the returned pointer is
                // not cached.
                return GetNativeLoggerFromWtf(Handle);
            }
            catch
            {
                return IntPtr.Zero;
            }
        }
    }
}
