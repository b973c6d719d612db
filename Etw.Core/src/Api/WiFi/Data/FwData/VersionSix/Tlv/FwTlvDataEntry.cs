/*
 * Holds one decoded TLV item: its source id and source name, type, length and value bytes, all
 * assigned by internal code.
 */
namespace Etw.Core.Api.WiFi.Data.FwData.VersionSix.Tlv
{
    using System.Collections.Generic;

    public class FwTlvDataEntry
    {
        public uint Source { get; internal set; }
        public string SourceName { get; internal set; }
        public uint Type { get; internal set; }
        public uint Length { get; internal set; }
        public IEnumerable<byte> Value { get; internal set; }
    }
}
