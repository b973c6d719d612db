/*
 * Holds one debug region's parameter groups, set only from within this assembly through internal
 * setters. Members never assigned read as null, and the two numeric members are nullable uints so
 * that this holds for them as well.
 */
using System;

namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// Each debug region has a set of configurable parameters
    /// <see cref="FwTlvTypeDbgRegion"/>
    /// </summary>
    public class FwTlvTypeDbgRegionConfig : IFwTlvTypeUnion
    {
        public FwTlvTypeDbgDeviceAddress DeviceAddr { get; internal set; }
        public FwTlvTypeDbgRegionSpecialDeviceAddress SpecialDeviceAddr { get; internal set; }
        public FwTlvTypeDbgRegionFifos Fifos { get; internal set; }
        public FwTlvTypeDbgRegionErrorTableInternal ErrorTable { get; internal set; }
        public FwTlvTypeDbgRegionInternalBuffer InternalBuffer { get; internal set; }
        public Nullable<UInt32> DramAllocationId { get; internal set; }
        public Nullable<UInt32> TlvOutputBitMask { get; internal set; }
       


    }
}
