using System.Collections.Generic;

namespace Etw.Core.Api.WiFi.Pcap
{
    /// <summary>
    /// Provide api for to parse pcap based on chip version.
    /// </summary>
    public interface IPcapVersionParser
    {
        /// <summary>
        /// Gets all the parsed data.
        /// </summary>
        /// <returns>Data enumerable.</returns>
        IEnumerable<byte> GetData();
    }
}
