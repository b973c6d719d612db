/*
 * Byte-sized enum of two dynamic preset entries, each named through EnumNameAttribute.
 */
namespace Prinerel.Plugin.Net.Tlv.Binary.Data.WifiFw
{
    internal enum DynamicPresetBits : byte
    {
        [EnumName(Name = "WOWLAN")]
        WowlanTriggerD3 = 0,

        [EnumName(Name = "PERIPH")]
        PeriphTriggerAny = 1
    }
}
