/*
 * Declares a native start from a config path that returns a handle, a matching stop, and a logger.
 */
using System;
using WtfPlugin.Net.Api.Service.Logger;

namespace Wtf.Net.Imp.Native.Wtf
{

    internal interface IWtfNativeProxy : IDisposable
    {

        ILogger Logger { get; }

        nint StartWtf(string wtfConfigFilePath);

        void StopWtf();

    }

}
