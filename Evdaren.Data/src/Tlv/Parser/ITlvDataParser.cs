using System.Collections.Generic;
using Evdaren.Data.Tlv.Parser.Collection;
using Evdaren.Data.Tlv.Types;

namespace Evdaren.Data.Tlv.Parser
{
    /// <summary>
    /// Parses a TLV stream into its records.
    /// </summary>
    public interface ITlvDataParser
    {
        /// <summary>
        /// Gets all records of the stream, in stream order.
        /// </summary>
        IEnumerable<IFwTlvTypeStruct> GetAllTlvData(IEnumerable<byte> tlvData);

        /// <summary>
        /// Gets all records of the stream as a collection.
        /// </summary>
        IFwTlvStructsCollection GetAllTlvStructs(IEnumerable<byte> tlvData);
    }
}
