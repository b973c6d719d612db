using System;
using System.Collections.Generic;

namespace Etw.Core.Api.Buffer
{
    /// <summary>
    /// Provide interface for Etw buffer.
    /// </summary>
    public interface IEtwBuffer
    {
        /// <summary>
        /// Gets the buffer payloads.
        /// </summary>
        Dictionary<string, object> Payloads { get; }

        /// <summary>
        /// Gets the buffer raw data.
        /// </summary>
        byte[] Data { get; }

        /// <summary>
        /// Gets the buffer identifier.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Gets the buffer system date time.
        /// </summary>
        DateTime SysDateTime { get; }

        /// <summary>
        /// Gets the buffer version.
        /// </summary>
        int Version { get; }
    }
}
