namespace Prinerel.Data.Message
{
    /// <summary>
    /// Base reply shape of an endpoint; Result defaults to false, so a reply returned early reads
    /// as failure.
    /// </summary>
    public class OperationReturnData
    {
        /// <summary>
        /// Operation result
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// Operation status message
        /// </summary>
        public string Message { get; set; }
    }
}
