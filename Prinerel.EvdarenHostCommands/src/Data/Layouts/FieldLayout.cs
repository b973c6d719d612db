using System;
using System.Linq;
using Newtonsoft.Json;
using Prinerel.EvdarenHostCommands.Data.Field;

namespace Prinerel.EvdarenHostCommands.Data.Layouts
{
    /// <summary>
    /// The layout of one field, reading that field's value.
    /// </summary>
    public abstract class FieldLayout
    {
        [JsonIgnore]
        internal CmdField Field { get; set; }

        /// <summary>
        /// The field's first four bytes as a little-endian number: "0105" gives 0x0501.
        /// </summary>
        public uint GetValue()
        {
            return Convert.FromHexString(Field.Value).Take(4).Select((value, index) => (uint)value << 8 * index).Aggregate(0u, (sum, value) => sum | value);
        }
    }
}
