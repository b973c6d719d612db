/*
 * Declares a three-level logger that takes plain string messages.
 */
namespace Wtf.Net.Imp.Native.Logger.Native
{

    internal interface INativeLogger
    {

        void Debug(string message);

        void Info(string message);

        void Error(string message);

    }

}
