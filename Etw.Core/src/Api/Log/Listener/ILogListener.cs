namespace Etw.Core.Api.Log.Listener
{
    /// <summary>
    /// Provides apis for log listener.
    /// </summary>
    public interface ILogListener
    {
        /// <summary>
        /// Defines the debug receiving api.
        /// </summary>
        /// <param name="message">Debug message.</param>
        void OnDebugLog(string message);

        /// <summary>
        /// Defines the information message receiving api.
        /// </summary>
        /// <param name="message">Information message.</param>
        void OnTraceLog(string message);

        /// <summary>
        /// Defines the error message receiving api.
        /// </summary>
        /// <param name="message">Error message.</param>
        void OnErrorLog(string message);
    }
}
