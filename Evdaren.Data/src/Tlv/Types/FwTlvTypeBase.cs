using System.Reflection;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// Common base for parsed records. Type id and struct name come from the class attributes, not
    /// from the payload.
    /// </summary>
    public abstract class FwTlvTypeBase : IFwTlvTypeStruct
    {
        public string StructType => GetStructName();
        public uint TlvType => GetTlvType();

        private uint GetTlvType()
        {
            var customAttributes = GetType().GetCustomAttribute<FwTlvTypeAttribute>();
            // A class without the type attribute reports type 0.
            return customAttributes == null ? 0 : (uint)customAttributes.TlvType;
        }
        private string GetStructName()
        {
            var customAttributes = GetType().GetCustomAttribute<FwTlvStructNameAttribute>();
            // A class without the struct name attribute reports "UnKnown".
            return customAttributes == null ? "UnKnown" : customAttributes.TlvStructName;
        }
    }
}
