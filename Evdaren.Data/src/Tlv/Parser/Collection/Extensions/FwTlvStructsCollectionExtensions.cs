using System;
using System.Collections.Generic;
using System.Linq;
using Types.Extensions.Arrays;

namespace Evdaren.Data.Tlv.Parser.Collection.Extensions
{
    /// <summary>
    /// Extension methods for <see cref="IFwTlvStructsCollection"/>.
    /// </summary>
    public static class FwTlvStructsCollectionExtensions
    {
        /// <summary>
        /// One dictionary per record, keyed by the camel-cased property names. Nested objects
        /// (debug header, region parameters) are flattened into the record's dictionary, and null
        /// properties are left out. Every value is a string or a list: numbers and enums as hex
        /// ("0x1F"), byte arrays as flat hex (a trigger's "data"), arrays as lists.
        /// </summary>
        public static IList<Dictionary<string, object>> ToFlatList(this IFwTlvStructsCollection tlvStructsCollection)
        {
            return tlvStructsCollection.Select(tlvStruct => AddProperties(new Dictionary<string, object>(), tlvStruct)).ToList();
        }

        private static Dictionary<string, object> AddProperties(Dictionary<string, object> flatData, object obj)
        {
            foreach (var property in obj.GetType().GetProperties())
            {
                var value = property.GetValue(obj);
                if (value == null)
                    continue;

                var key = char.ToLowerInvariant(property.Name[0]) + property.Name.Substring(1);
                if (value.GetType().IsClass && !(value is string) && !(value is Array))
                    AddProperties(flatData, value);
                else
                    flatData[key] = ToFlatValue(value);
            }

            return flatData;
        }

        private static object ToFlatValue(object value)
        {
            switch (value)
            {
                case string text:
                    return text;
                case byte[] bytes:
                    return bytes.ToHexStringFlat();
                case Array array:
                    return array.Cast<object>().Select(ToFlatValue).ToList();
                default:
                    // An array element that is an object (a command version) becomes its own dictionary.
                    return value.GetType().IsClass
                        ? AddProperties(new Dictionary<string, object>(), value)
                        : string.Format("0x{0:X}", value);
            }
        }
    }
}
