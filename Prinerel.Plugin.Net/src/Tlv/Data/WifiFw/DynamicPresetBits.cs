/*
 * Byte-backed enum with two members, 0 and 1, each carrying an EnumName name.
 */
using Types.Extensions;

namespace Prinerel.Plugin.Net.Tlv.Data.WifiFw
{
	internal enum DynamicPresetBits : byte
	{
		[EnumName(Name = "WOWLAN")]
		WowlanTriggerD3 = 0,
		
		[EnumName(Name = "PERIPH")]
		PeriphTriggerAny = 1,
	}
}
