namespace WtfPlugin.Net.Api.Service.Proxy.Data
{

    /// <summary>
    /// The reply of a call: Data when it passed, else HasError and the error text.
    /// </summary>
    public class CallReturnData<TReturnType>
    {

        public TReturnType Data { get; set; }

        public bool HasError { get; set; }

        public string ErrorMessage { get; set; }

    }

}
