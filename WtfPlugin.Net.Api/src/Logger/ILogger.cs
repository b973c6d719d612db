using System;

namespace WtfPlugin.Net.Api.Service.Logger
{

    /// <summary>
    /// The host's log; callStackDepth picks the frame whose file, line and method tag the line.
    /// </summary>
    public interface ILogger
    {

        void Debug(string message, int callStackDepth = 2);

        void Info(string message, int callStackDepth = 2);

        void Error(string message, int callStackDepth = 2);

        void Error(Exception exception);

    }

}
