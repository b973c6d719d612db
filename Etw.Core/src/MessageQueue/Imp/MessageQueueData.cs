/*
 * Carries one settable flag that says whether queued data should be flushed on dispose.
 */
namespace Etw.Core.MessageQueue.Imp
{
    internal class MessageQueueData
    {
        internal bool FlushDataOnDispose { get; set; }
    }
}
