using System;
using System.IO.Pipes;

namespace WtfBox.Net
{
    internal class Program
    {
        const string ReadyIndicator = "ready";
        const string StopIndicator = "stop";

        /// <summary>
        /// Any exception is printed with its stack trace, then the whole process ends with code 1.
        /// </summary>
        static void ExecuteSafeAndExitOnError(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());

                Environment.Exit(exitCode: 1);
            }
        }
    }
}
