using WtfPlugin.Net.Api.Service.Proxy.Data;

namespace WtfPlugin.Net.Api.Service.Proxy
{

    /// <summary>
    /// Calls the endpoints of another deployed service; messages and replies cross as JSON.
    /// </summary>
    public interface IWtfServiceProxy
    {

        void Call<TMessageType>(string endPointUrl, TMessageType message);

        CallReturnData<TReturnType> Call<TReturnType, TMessageType>(string endPointUrl, TMessageType message);

        CallReturnData<TReturnType> Call<TReturnType, TMessageType>(CallData callData, TMessageType message);

    }

}
