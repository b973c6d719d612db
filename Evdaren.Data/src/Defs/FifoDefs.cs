using System.Collections.Generic;

namespace Evdaren.Data.Defs
{
    /// <summary>
    /// Contains definitions of the Fifo specific elements
    /// </summary>
    public static class FifoDefs
    {
        /// <summary>
        /// Defines a bit to be set in the FIFO IDs in case this FIFO is on the Umac CHNL Path
        /// </summary>
        public static readonly uint UmacRxFiFoBit = 0x80000000;

        /// <summary>
        /// Holds the String constant to be used in case a Fifo name cannot be found
        /// </summary>
        internal static readonly string NoFifoNameFound = "FiFo identifier is not mapped";

        /// <summary>
        /// The TxFiFoId of the LMAC 1. This is derived from <see cref="FwTlvRegionsDefs"/>::FifoId, hence must not be changed
        /// </summary>
        public static readonly uint Lmac1Id = 0;

        /// <summary>
        /// The TxFiFoId of the LMAC 2. This is derived from <see cref="FwTlvRegionsDefs"/>::FifoId, hence must not be changed
        /// </summary>
        public static readonly uint Lmac2Id = 1;

        /// <summary>
        /// Contains associations between RxFifo Id's and their assumed names
        /// </summary>
        /// <remarks>Even on TIu there is not another name for these FiFos, hence reverting to the names of the HALs</remarks>
        internal static readonly Dictionary<uint, string> RxFifoNames = new Dictionary<uint, string>
            {
                {0, "Lmac1RxFifo"},
                {1, "Lmac1RxFifo"}, //on EHL this is the Lmac's Rx Fifo on UChannel
                {2, "Lmac2RxFifo"},
                {0 | UmacRxFiFoBit, "UmacRxFifo"},
                {1 | UmacRxFiFoBit, "UmacRxFifo"},
                {2 | UmacRxFiFoBit, "UmacControlRxFifo"},
            };

        /// <summary>
        /// Contains associcated between FiFo Register addresses and FiFo Register names.
        /// </summary>
        /// <remarks>
        /// original definitions of e.g. Rx FiFo1 were removed as they contradict with the corresponding Tx FiFo and are not used, see JIRA OCL-69
        /// </remarks>
        internal static readonly Dictionary<uint, string> FifoRegisterAddressesToNamesMap = new Dictionary<uint, string>
        {
            {0xa00414,"TXF_WR_PTR"},
            {0xa00410,"TXF_RD_PTR"},
            {0xa00418,"TXF_FENCE_PTR"},
            {0xa00424,"TXF_LOCK_FENCE"},
            {0xa00c50,"RXF_RD_WR_PTR"},
            {0xa00c54,"RXF_RD_RD_PTR"},
            {0xa00c4c,"RXF_RD_FENCE_PTR"},
            {0xa00e50,"RXF2_RD_WR_PTR"},
            {0xD00E50,"RXF2_RD_WR_PTR"},
            {0xa00e54,"RXF2_RD_RD_PTR"},
            {0xD00E54,"RXF2_RD_RD_PTR"},
            {0xa00e4c,"RXF2_RD_FENCE_PTR"},
            {0xD00E4C,"RXF2_RD_FENCE_PTR"},
            {0xD05a50,"RXF2C_RD_WR_PTR"},
            {0xD05a54, "RXF2C_RD_RD_PTR"},
            {0xD05a4c, "RXF2C_RD_FENCE_PTR"},
        };

        /// <summary>
        /// Holds data from <see cref="FifoRegisterAddressesToNamesMap"/> with the corresponding FiFo base address value removed from the address
        /// </summary>
        internal static readonly Dictionary<string, string> FifoRegisterNamesMap = new Dictionary<string, string>
        {
            {"WrPtr","TXF_WR_PTR"},
            {"RdPtr","TXF_RD_PTR"},
            {"FencePtr","TXF_FENCE_PTR"},
            {"HBusWrPtr","TXF_HBUS_WR_PTR"},
        };
    }
}
