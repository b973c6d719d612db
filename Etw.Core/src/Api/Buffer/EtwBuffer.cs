using System;
using System.Collections.Generic;

namespace Etw.Core.Api.Buffer
{
    /// <summary>
    /// Contain raw data from etw.
    /// </summary>
    public class EtwBuffer : IEtwBuffer
    {
        /// <summary>
        /// Gets or sets the buffer payloads.
        /// </summary>
        public Dictionary<string, object> Payloads { get; set; }

        /// <summary>
        /// Gets or sets the buffer raw data.
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// Gets or sets the buffer identifier.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the buffer system date time.
        /// </summary>
        public DateTime SysDateTime { get; set; }

        /// <summary>
        /// Gets or sets the buffer version.
        /// </summary>
        public int Version { get; set; }
    }
}
