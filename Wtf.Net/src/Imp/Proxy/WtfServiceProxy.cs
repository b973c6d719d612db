/*
 * Calls a native service proxy with a JSON-serialized message, either without a result or with a
 * reply parsed back into a typed result. For a reply, the native side fills a struct with a
 * success flag and a pointer to reply or error text. That text is copied into a managed string,
 * turned into data or an error message, and the native buffer is then released. The CallData
 * overload forwards to the endpoint-based call.
 */
namespace Wtf.Net.Imp.Proxy
{
    using Native.Defs;
    using Newtonsoft.Json;
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Security;
    using WtfPlugin.Net.Api.Service.Proxy;
    using WtfPlugin.Net.Api.Service.Proxy.Data;

    internal class WtfServiceProxy : IWtfServiceProxy
    {
        /// <summary>
        /// Native proxy handle passed to every native call.
        /// </summary>
        private readonly IntPtr m_ServiceProxyHandle;

        [DllImport(NativeInfoDefs.WtfNativeAdapterDllPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern void CallServiceProxyNoReturnData(IntPtr serviceProxyHandle, string uri, string message);

        [DllImport(NativeInfoDefs.WtfNativeAdapterDllPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern void CallServiceProxyReturnData(IntPtr serviceProxyHandle, ref NativeCallBackDataIntPtr callBackDataIntPtr, string uri, string message);

        [DllImport(NativeInfoDefs.WtfNativeAdapterDllPath, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr FreeServiceProxyReturnData(IntPtr retDataHandle);

        internal WtfServiceProxy(IntPtr serviceProxyHandle)
        {
            m_ServiceProxyHandle = serviceProxyHandle;
        }

        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        public void Call<TMessageType>(string endPointUrl, TMessageType message)
        {
            // JsonConvert writes a null message as the text "null".
            string value = JsonConvert.SerializeObject(message);

            CallServiceProxyNoReturnData(m_ServiceProxyHandle, endPointUrl, value);
        }

        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        public CallReturnData<TReturnType> Call<TReturnType, TMessageType>(string endPointUrl, TMessageType message)
        {
            string value = JsonConvert.SerializeObject(message);

            // Starts zeroed; the native call fills Passed and CallBackDataOrError through the ref
            // argument.
            NativeCallBackDataIntPtr callBackData = default(NativeCallBackDataIntPtr);
            CallServiceProxyReturnData(m_ServiceProxyHandle, ref callBackData, endPointUrl, value);

            // Copies the native text before the buffer is freed; a zero pointer gives null.
            string dataOrErrorValue = Marshal.PtrToStringAnsi(callBackData.CallBackDataOrError);

            // The defaults describe success; only the failure branch changes HasError and
            // ErrorMessage.
            CallReturnData<TReturnType> returnData = new CallReturnData<TReturnType>()
            {
                HasError = false,
                ErrorMessage = string.Empty
            };

            try
            {
                if (callBackData.Passed)
                {
                    // A reply that is not valid JSON for TReturnType throws out of this method
                    // after the finally block has run.
                    returnData.Data = JsonConvert.DeserializeObject<TReturnType>(dataOrErrorValue);
                }
                else
                {
                    returnData.HasError = true;
                    // On failure the native text becomes the error message and Data keeps its
                    // default.
                    returnData.ErrorMessage = dataOrErrorValue;
                }
            }
            finally
            {
                // The native buffer is released only after its text has been copied into a managed
                // string above, and is released on the success and the error path, and when the
                // reply does not deserialize.
                FreeServiceProxyReturnData(callBackData.CallBackDataOrError);
            }

            return returnData;
        }

        /// <summary>
        /// Calls CallData's endpoint; the native call has no timeout of its own, so CallTimeOut
        /// is not passed on.
        /// </summary>
        public CallReturnData<TReturnType> Call<TReturnType, TMessageType>(CallData callData, TMessageType message)
        {
            return Call<TReturnType, TMessageType>(callData.EndPointUrl, message);
        }

    }
}
