namespace Prinerel.Data.Message
{
    /// <summary>
    /// The component a log line comes from; services pass it where the logger takes its call
    /// stack depth.
    /// </summary>
    public enum LoggerMessageComponent
    {
        WI_FI_COMPONENT = 1
    }
}
