namespace Prinerel.Data.Message.Generic
{
    /// <summary>
    /// Adds a typed payload to the base reply; Data stays at its default when an endpoint returns
    /// early on error.
    /// </summary>
    public class OperationReturnDataGeneric<TReturnType> : OperationReturnData
    {
        public TReturnType Data { get; set; }
    }
}
