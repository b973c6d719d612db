/*
 * Binds a TLV value class to one FwTlvTypes value; TlvDataParser reads it to choose the class that
 * builds each record.
 */
using System;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Attributes
{
    public class FwTlvTypeAttribute : Attribute
    {
        public FwTlvTypeAttribute(FwTlvTypes tlvType)
        {
            TlvType = tlvType;
        }

        public FwTlvTypes TlvType { get; }
    }
}
