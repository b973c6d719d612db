/*
 * Stores the native handle that a concrete provider passes to its own native lookup; subclasses
 * only implement GetNativeLogger.
 */
namespace Wtf.Net.Imp.Native.Logger.Provider
{
    using System;

    internal abstract class NativeLoggerProviderBase : INativeLoggerProvider
    {
        #region Protected members
        protected readonly IntPtr Handle = default(IntPtr);
        #endregion

        #region Public methods

        public abstract IntPtr GetNativeLogger();

        #endregion

        protected NativeLoggerProviderBase(IntPtr handle)
        {
            Handle = handle;
        }
    }
}
