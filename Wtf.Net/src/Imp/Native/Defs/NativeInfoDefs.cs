/*
 * Holds the file name of the native adapter library.
 */
namespace Wtf.Net.Imp.Native.Defs
{

    internal static class NativeInfoDefs
    {

        internal const string WtfNativeAdapterDllPath = "wtf.net.adapter.dll";

    }

}
