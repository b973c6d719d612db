/*
 * Value type holding a 32-bit type field followed by three single-byte token configuration fields.
 */
namespace Prinerel.Plugin.Net.Tlv.Binary.Data.WifiFw
{
    internal struct LdbgTokenConfigCommand
    {
        internal uint Type;

        internal byte TokenNumber;

        internal byte PresetConfigFlags;

        internal byte DynamicPresetBitmask;
    }
}
