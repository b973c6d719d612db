using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prinerel.EvdarenHostCommands.Data.Layouts;
using Prinerel.EvdarenHostCommands.Data.Layouts.DropdownFieldLayout;
using Prinerel.EvdarenHostCommands.Data.Layouts.SignalsFieldLayout;
using Prinerel.EvdarenHostCommands.Data.Layouts.StructFieldLayout;

namespace Prinerel.EvdarenHostCommands.Data.Field
{
    /// <summary>
    /// One field of a host command's data: Size bytes of the command (a STRUCT spans its fields in
    /// order), decoded by the layout its Type names (STRUCT, DROPDOWN, SIGNAL_ANALYZER; any other
    /// type is a plain number). Value is the field's bytes as hex, in the command's byte order.
    /// </summary>
    public class CmdField
    {
        private static readonly Dictionary<string, Type> LayoutTypes = new Dictionary<string, Type>
        {
            ["STRUCT"] = typeof(StructFieldLayout),
            ["DROPDOWN"] = typeof(DropdownFieldLayout),
            ["SIGNAL_ANALYZER"] = typeof(SignalsFieldLayout)
        };

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Bytes of a field that is not a STRUCT.
        /// </summary>
        [JsonProperty("size")]
        public int Size { get; set; }

        [JsonProperty("readonly")]
        public bool Readonly { get; set; }

        [JsonProperty("metadata")]
        public Dictionary<string, string> Metadata { get; set; }

        [JsonProperty("value")]
        public string Value { get; private set; } = string.Empty;

        /// <summary>
        /// The layout of Type, read from the definition's "layout" object; null for a plain number.
        /// </summary>
        [JsonProperty("layout")]
        public object LayoutInstance { get; set; }

        /// <summary>
        /// Decodes a command's data given as hex, e.g. "2B000000": this field takes the first bytes,
        /// a STRUCT hands them on to its fields in turn; bytes past the end of the data read as 0.
        /// </summary>
        public void SetValue(string hex)
        {
            Decode(Convert.FromHexString(hex), 0);
        }

        /// <summary>
        /// Takes this field's bytes from offset and returns the offset after them.
        /// </summary>
        private int Decode(byte[] data, int offset)
        {
            var end = LayoutInstance is StructFieldLayout structLayout
                ? structLayout.FieldsInternal.Aggregate(offset, (next, field) => field.Decode(data, next))
                : offset + Size;
            Value = Convert.ToHexString(Enumerable.Range(offset, end - offset).Select(i => i < data.Length ? data[i] : (byte)0).ToArray());
            return end;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (LayoutInstance is JObject layout && LayoutTypes.TryGetValue(Type ?? string.Empty, out var layoutType))
            {
                var layoutInstance = (FieldLayout)layout.ToObject(layoutType);
                layoutInstance.Field = this;
                LayoutInstance = layoutInstance;
            }
        }
    }
}
