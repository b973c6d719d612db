/*
 * Copies the given records into a list in the order they come, and the private constructor leaves
 * CreateNew as the only way to build one.
 */
using System.Collections.Generic;
using Evdaren.Data.Tlv.Types;

namespace Evdaren.Data.Tlv.Parser.Collection
{
    internal class FwTlvStructsCollection : List<IFwTlvTypeStruct>, IFwTlvStructsCollection
    {
        internal static IFwTlvStructsCollection CreateNew(IEnumerable<IFwTlvTypeStruct> tlvStructs) => new FwTlvStructsCollection(tlvStructs);

        private FwTlvStructsCollection(IEnumerable<IFwTlvTypeStruct> tlvStructs)
            : base(tlvStructs)
        {
        }
    }
}
