namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// Marks a class whose properties are alternatives: only the ones that are not null hold data.
    /// </summary>
    public interface IFwTlvTypeUnion
    {
    }
}
