/*
 * Names the endpoint to call and how long to wait for its reply.
 */
using System;

namespace WtfPlugin.Net.Api.Service.Proxy.Data
{

    public class CallData
    {

        public string EndPointUrl { get; set; }

        public TimeSpan CallTimeOut { get; set; }

    }

}
