namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// A parsed TLV record.
    /// </summary>
    public interface IFwTlvTypeStruct
    {
        /// <summary>
        /// Gets the firmware struct name of the record.
        /// </summary>
        string StructType { get; }

        /// <summary>
        /// Gets the TLV type code of the record.
        /// </summary>
        uint TlvType { get; }
    }
}
