/*
 * Implements ILogger by capturing the current stack trace with file and line information. It
 * formats that trace together with the message through ControlMessage and forwards the text to the
 * wrapped native logger at the same level.
 */
namespace Wtf.Net.Imp.Native.Logger.Native
{
    using Message;
    using System.Diagnostics;
    using WtfPlugin.Net.Api.Service.Logger;

    internal sealed class NativeLoggerProxy : ILogger
    {
        /// <summary>
        /// Default number of frames skipped past the first ILogger frame when ControlMessage picks
        /// the calling frame.
        /// </summary>
        private const int CallStackDepth = 2;

        private readonly INativeLogger m_NativeLogger = null;

        internal NativeLoggerProxy(INativeLogger nativeLogger)
        {
            m_NativeLogger = nativeLogger;
        }

        public void Debug(string message, 
            int callStackDepth = CallStackDepth)
        {
            ControlMessage controlMessage = new ControlMessage
            {
                Message = message,
                MessageStackTrace = new StackTrace(true)
            };
            m_NativeLogger.Debug(controlMessage.GetControlMessageDataFormatted(callStackDepth));
        }

        public void Info(string message, 
            int callStackDepth = CallStackDepth)
        {
            ControlMessage controlMessage = new ControlMessage
            {
                Message = message,
                MessageStackTrace = new StackTrace(true)
            };
            m_NativeLogger.Info(controlMessage.GetControlMessageDataFormatted(callStackDepth));
        }

        public void Error(string message, 
            int callStackDepth = CallStackDepth)
        {
            ControlMessage controlMessage = new ControlMessage
            {
                Message = message,
                MessageStackTrace = new StackTrace(true)
            };
            m_NativeLogger.Error(controlMessage.GetControlMessageDataFormatted(callStackDepth));
        }

        public void Error(System.Exception exception)
        {
            ControlMessage controlMessage = new ControlMessage
            {
                Message = exception.Message,
                MessageStackTrace = new StackTrace(exception, true)
            };

            string message = controlMessage.GetControlMessageDataFormatted();
            // An exception that was never thrown has no frames, so the formatted text is null and
            // nothing is logged.
            if (string.IsNullOrEmpty(message))
            {
                return;
            }
            m_NativeLogger.Error(message);
        }
    }
}
