using System.Collections.Generic;

namespace HostCommandUiTypes.Api.EvdarenWizard.Channels
{
    /// <summary>
    /// A channel of the Evdaren wizard, configured by the F6 commands whose type (a value of the
    /// enum TypeEnum) is one of CommandTypes.
    /// </summary>
    public interface IEvdarenChannel
    {
        string Name { get; }

        uint Value { get; }

        bool IsHidden { get; }

        /// <summary>
        /// Hardware or RF names the channel is offered for; empty for all.
        /// </summary>
        IEnumerable<string> HwDeps { get; }

        string TypeEnum { get; }

        IEnumerable<string> CommandTypes { get; }

        /// <summary>
        /// The screen that configures the channel: "analyzer", else the default fields.
        /// </summary>
        string ScreenType { get; }

        IDictionary<string, string> ScreenData { get; }
    }
}
