/*
 * Tags a TLV value class with a struct name string, which is read-only after construction.
 */
using System;

namespace Evdaren.Data.Tlv.Attributes
{
    public class FwTlvStructNameAttribute : Attribute
    {
        public FwTlvStructNameAttribute(string tlvStructName)
        {
            TlvStructName = tlvStructName;
        }

        public string TlvStructName { get; }
    }
}
