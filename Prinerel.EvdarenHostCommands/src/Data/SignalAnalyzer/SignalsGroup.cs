using System.Collections.Generic;
using HostCommandUiTypes.Api.SignalAnalyzer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Prinerel.EvdarenHostCommands.Data.SignalAnalyzer
{
    /// <summary>
    /// A numbered group of signals; Selected and each signal's Checked tell what a command picks.
    /// </summary>
    public class SignalsGroup : ISignalsGroup
    {
        [JsonProperty("number")]
        public JToken Number { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("selected")]
        public bool Selected { get; set; }

        [JsonProperty("signals")]
        public List<Signal> SignalsInternal { get; set; } = new List<Signal>();
    }

    /// <summary>
    /// A signal and its bit (Value) in a command's signals mask.
    /// </summary>
    public class Signal
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public JToken Value { get; set; }

        [JsonProperty("checked")]
        public bool Checked { get; set; }
    }
}
