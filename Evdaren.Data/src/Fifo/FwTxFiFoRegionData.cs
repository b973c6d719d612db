/*
 * Tags shared FIFO region data as transmit-side and adds no members.
 */
namespace Evdaren.Data.Fifo
{
    public class FwTxFiFoRegionData : FwFiFoRegionData, IFwTxFifoRegionData
    {
    }
}
