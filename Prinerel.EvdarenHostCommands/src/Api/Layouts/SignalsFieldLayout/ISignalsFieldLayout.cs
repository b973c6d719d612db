namespace HostCommandUiTypes.Api.Layouts.SignalsFieldLayout
{
    public interface ISignalsFieldLayout
    {
        /// <summary>
        /// The name of the field that holds the signals group's number.
        /// </summary>
        string GroupFieldName { get; }
    }
}
