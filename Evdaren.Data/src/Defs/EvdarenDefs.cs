namespace Evdaren.Data.Defs
{
    /// <summary>
    /// Magic numbers and bit layout used to tell dump region kinds apart and to split the Hw type
    /// word.
    /// </summary>
    public static class EvdarenDefs
    {
        /// <summary>
        /// Defines the magic number for Wifi Evdaren Dump regions
        /// </summary>
        public static readonly int WifiEvdarenMagicNumber = 0x14789633;

        /// <summary>
        /// Defines the magic number for MfUart Evdaren Dump regions
        /// </summary>
        public static readonly int MfuartEvdarenMagicNumber = 0x14789634;

        /// <summary>
        /// Defines the magic number for Bt Evdaren Dump regions
        /// </summary>
        public static readonly int BtEvdarenMagicNumber = 0x14789635;

        /// <summary>
        /// Defines the bit position for the Phy jacket bit
        /// </summary>
        public static readonly int PhyJacketBitPosition = 12;


        /// <summary>
        /// Defines the bit mask for the Phy jacket bit removed from Hw type
        /// </summary>
        public static readonly int PhyJacketBitMask = 1 << PhyJacketBitPosition;

        /// <summary>
        /// Defines the bit position for the Phy Cdb bit
        /// </summary>
        public static readonly int PhyCdbBitPosition = 13;

        /// <summary>
        /// Defines the bit mask for the Phy Cdb bit removed from Hw type
        /// </summary>
        public static readonly int PhyCdbBitMask = 1 << PhyCdbBitPosition;

        /// <summary>
        /// Defines the bit mask for HwType / will also cut off additional bits
        /// </summary>
        public static readonly int HwTypeBitMask = 0xFFF;
    }
}
