namespace Evdaren.Data.Tlv.Types.Extensions
{
    /// <summary>
    /// Extension methods for <see cref="IFwTlvTypeDebugStruct"/>.
    /// </summary>
    public static class FwTlvTypeDebugStructExtensions
    {
        /// <summary>
        /// The upper 16 bits of a domain hold preset bits.
        /// </summary>
        private static readonly uint PresetBitsMask = 0xFFFF0000;

        /// <summary>
        /// Clears the preset bits of the record's domain, e.g. 0x00030001 becomes 0x00000001.
        /// </summary>
        public static void ResetDomainToDefault(this IFwTlvTypeDebugStruct debugStruct)
        {
            debugStruct.DbgHeader.Domain &= ~PresetBitsMask;
        }
    }
}
