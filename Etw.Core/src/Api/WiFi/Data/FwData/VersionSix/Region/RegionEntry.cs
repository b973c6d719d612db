/*
 * Groups one firmware region header with the data chunks that belong to it. Internal code fills
 * RegionHeader and InternalChunks, and Chunks exposes that same list without copying it.
 */
namespace Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region
{
    using System.Collections.Generic;
    using System.Linq;
    using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
    using General;
    using Header;
    using Chunk;

    [EventType(43, 6)]
    public class RegionEntry : GenericInfo
    {
        internal List<FwDataChunk> InternalChunks { get; } = new List<FwDataChunk>();

        public RegionEntry() : base(Enumerable.Empty<byte>().ToArray())
        {
        }

        /// <summary>
        /// Reads through RegionHeader, so it throws if no header has been assigned yet.
        /// </summary>
        public override int EventReason => RegionHeader.EventReason;

        public FwRegionHeaderData RegionHeader { get; internal set; }
        public IEnumerable<FwDataChunk> Chunks => InternalChunks;
    }
}
