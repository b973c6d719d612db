using System;

namespace Prinerel.EvdarenHostCommands.Data.Field
{
    public static class CmdFieldEditingUtils
    {
        /// <summary>
        /// The value's four bytes as hex in little-endian order, the order CmdField.SetValue reads:
        /// 0x12 gives "12000000".
        /// </summary>
        public static string UIntToLittleEndianString(uint value)
        {
            return Convert.ToHexString(BitConverter.GetBytes(value));
        }
    }
}
