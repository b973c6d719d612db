/*
 * Plain struct of four fields: a uint Type followed by three byte values.
 */
namespace Prinerel.Plugin.Net.Tlv.Data.WifiFw
{
	internal struct LdbgTokenConfigCommand
	{
		internal uint Type;
		
		internal byte TokenNumber;
		
		internal byte PresetConfigFlags;
		
		internal byte DynamicPresetBitmask;
	}
}
