/*
 * Byte-backed enum numbered 0 to 5 consecutively; three members carry EnumName names, and the rest
 * keep their member names.
 */
using Types.Extensions;

namespace Prinerel.Plugin.Net.Tlv.Data.WifiFw
{
	internal enum ConfigModeFlagsBits : byte
	{
		[EnumName(Name = "MULTICOMM")]
		Multicomm = 0,
		
		[EnumName(Name = "PS_IN_MULTICOMM")]
		EnablePowerSaveInMulticomm = 1,
		
		[EnumName(Name = "100NS_TIMESTAMP")]
		Enable100NsTimeStamp = 2,
		
		EnableDebugAssert = 3,
		EnableDbgiPowerSave = 4,
		EnableMemoryRetention = 5,
	}
}
