namespace Prinerel.Data.Message
{
    /// <summary>
    /// Result and message of an operation, as services reply to each other.
    /// </summary>
    public class OperationMessage
    {
        /// <summary>
        /// Operation result
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// Execution result message
        /// </summary>
        public string Message { get; set; }
    }
}
