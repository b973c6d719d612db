/*
 * Supplies the native logger pointer belonging to a native actor by passing the stored actor
 * handle to the native adapter on each request.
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
    internal class NativeLoggerProviderFromNativeActor : NativeLoggerProviderBase
    {
        [DllImport(NativeInfoDefs.WtfNativeAdapterDllPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GetNativeLoggerFromNativeActor(IntPtr nativeActorHandle);

        internal NativeLoggerProviderFromNativeActor(IntPtr actorHandle) : base(actorHandle)
        {
        }

        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        public override IntPtr GetNativeLogger()
        {
            // Any exception, including the corrupted-state ones this attribute lets through,
            // yields IntPtr.Zero, which NativeLogger treats as no logger and so skips the message.
            try
            {
                return GetNativeLoggerFromNativeActor(Handle);
            }
            catch
            {
                return IntPtr.Zero;
            }
        }
    }
}
