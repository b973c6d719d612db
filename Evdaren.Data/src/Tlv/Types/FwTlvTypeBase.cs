/*
 * Gives every TLV struct class its type code and struct name. Both are read by reflection from
 * attributes on the runtime subclass, and they are looked up again on each property access.
 */
using System.Reflection;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    public abstract class FwTlvTypeBase : IFwTlvTypeStruct
    {
        public string StructType => GetStructName();
        public uint TlvType => GetTlvType();

        private uint GetTlvType()
        {
            var typeAttribute = GetType().GetCustomAttribute<FwTlvTypeAttribute>();
            // A subclass without the type attribute reports 0, and one without the name attribute
            // reports "UnKnown".
            return typeAttribute == null ? 0 : (uint)typeAttribute.TlvType;
        }
        private string GetStructName()
        {
            var nameAttribute = GetType().GetCustomAttribute<FwTlvStructNameAttribute>();
            return nameAttribute == null ? "UnKnown" : nameAttribute.TlvStructName;
        }
    }
}
