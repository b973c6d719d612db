using System.Collections.Generic;
using Evdaren.Data.Tlv.Types;

namespace Evdaren.Data.Tlv.Parser.Collection
{
    /// <summary>
    /// The records parsed from one TLV stream, in stream order.
    /// </summary>
    public interface IFwTlvStructsCollection : IEnumerable<IFwTlvTypeStruct>
    {
    }
}
