/*
 * Declares access to the native logger as a pointer-sized handle.
 */
namespace Wtf.Net.Imp.Native.Logger.Provider
{

    internal interface INativeLoggerProvider
    {

        nint GetNativeLogger();

    }

}
