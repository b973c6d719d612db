/*
 * Declares the conversion of a plugin service into NativeActorData.
 */
using Wtf.Net.Imp.Native.Data;
using WtfPlugin.Net.Api.Service;

namespace Wtf.Net.Imp.Handlers
{

    internal interface IWtfServiceHandlersProvider
    {

        NativeActorData GetNativeActorDataFromWtfService(IWtfService wtfService);

    }

}
