namespace HostCommandUiTypes.Api.SignalAnalyzer
{
    /// <summary>
    /// A group of signals as the signal analyzer screen shows it.
    /// </summary>
    public interface ISignalsGroup
    {
    }
}
