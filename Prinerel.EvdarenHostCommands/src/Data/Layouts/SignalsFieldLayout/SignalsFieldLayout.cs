using HostCommandUiTypes.Api.Layouts.SignalsFieldLayout;
using Newtonsoft.Json;

namespace Prinerel.EvdarenHostCommands.Data.Layouts.SignalsFieldLayout
{
    /// <summary>
    /// A bit mask of the signals of the group that the sibling field GroupFieldName picks.
    /// </summary>
    public class SignalsFieldLayout : FieldLayout, ISignalsFieldLayout
    {
        [JsonProperty("groupField")]
        public string GroupFieldName { get; set; }
    }
}
