using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Prinerel.EvdarenHostCommands.Data.Layouts.DropdownFieldLayout
{
    /// <summary>
    /// A number picked from the named values of the enum SourceName.
    /// </summary>
    public class DropdownFieldLayout : FieldLayout
    {
        [JsonProperty("source")]
        public string SourceName { get; set; }

        [JsonProperty("data")]
        public List<DropdownItem> DataInternal { get; set; } = new List<DropdownItem>();

        /// <summary>
        /// The text of the item holding the field's value; empty when none does.
        /// </summary>
        public string GetStringValue()
        {
            var value = GetValue();
            return DataInternal.FirstOrDefault(item => item.Value?.ToObject<uint>() == value)?.Text ?? string.Empty;
        }
    }

    /// <summary>
    /// One named value of a dropdown.
    /// </summary>
    public class DropdownItem
    {
        [JsonProperty("value")]
        public JToken Value { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }
    }
}
