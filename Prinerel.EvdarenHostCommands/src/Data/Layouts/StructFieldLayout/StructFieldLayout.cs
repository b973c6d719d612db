using System.Collections.Generic;
using Newtonsoft.Json;
using Prinerel.EvdarenHostCommands.Data.Field;

namespace Prinerel.EvdarenHostCommands.Data.Layouts.StructFieldLayout
{
    /// <summary>
    /// A struct: its fields, one after another.
    /// </summary>
    public class StructFieldLayout : FieldLayout
    {
        [JsonProperty("fields")]
        public List<CmdField> FieldsInternal { get; set; } = new List<CmdField>();
    }
}
