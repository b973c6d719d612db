/*
 * Defines structures and delegate signatures for callbacks exchanged with native code, each
 * carrying a pass flag and either a result or an error.
 */
using System.Runtime.InteropServices;

namespace Wtf.Net.Imp.Native.Defs
{

#pragma warning disable 0169
    internal struct NativeCallBackDataIntPtr
    {

        /// <summary>
        /// UnmanagedType.Bool marshals this as a four-byte Win32 BOOL, so the native field must be
        /// int-sized.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        internal bool Passed;

        /// <summary>
        /// Pointer-sized, so its width follows the bitness of the process.
        /// </summary>
        internal nint CallBackDataOrError;

    }

    internal struct NativeCallBackData
    {

        [MarshalAs(UnmanagedType.Bool)]
        internal bool Passed;

        /// <summary>
        /// Marshaled as an ANSI char pointer; this one field carries either the result or the error
        /// text, according to Passed.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        internal string CallBackDataOrError;

    }
#pragma warning restore 0169

    /// <summary>
    /// Passing the struct by ref with In and Out lets the callee write its outcome back to the
    /// caller.
    /// </summary>
    internal delegate void InvokeCallBack(
        [MarshalAs(UnmanagedType.LPStr)] string message,
        [In] [Out] ref NativeCallBackData nativeCallBackData);

    internal delegate void InvokeVoidReturnCallBack(
        [MarshalAs(UnmanagedType.LPStr)] string message,
        [In] [Out] ref NativeCallBackData nativeCallBackData);

    internal delegate void InvokeVoidParamCallBack(
        [In] [Out] ref NativeCallBackData nativeCallBackData);

    internal delegate void InvokeVoidReturnAndVoidParamCallBack(
        [In] [Out] ref NativeCallBackData nativeCallBackData);

}
