/*
 * Tags shared FIFO region data as receive-side and adds no members.
 */
namespace Evdaren.Data.Fifo
{
    public class FwRxFiFoRegionData : FwFiFoRegionData, IFwRxFifoRegionData
    {
    }
}
