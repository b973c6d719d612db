namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// A debug TLV record, which begins with the debug header.
    /// </summary>
    public interface IFwTlvTypeDebugStruct : IFwTlvTypeStruct
    {
        /// <summary>
        /// Gets the debug header (data version and domain).
        /// </summary>
        FwTlvTypeDbgHeader DbgHeader { get; }
    }
}
