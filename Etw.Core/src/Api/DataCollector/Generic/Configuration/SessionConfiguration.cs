using System;

namespace Etw.Core.Api.DataCollector.Generic.Configuration
{
    /// <summary>
    /// Holds configuration for session.
    /// </summary>
    public class SessionConfiguration
    {
        /// <summary>
        /// Gets or sets the session circular buffer size.
        /// </summary>
        public int CircularBufferMB
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the maximum time for flushing buffers.
        /// </summary>
        public TimeSpan BufferFlushTime
        {
            // Defaults to 50 ms.
            get;
            set;
        } = TimeSpan.FromMilliseconds(50);

        /// <summary>
        /// Gets or sets the session name.
        /// </summary>
        public string SessionName
        {
            // A new GUID per instance keeps concurrent sessions from sharing a name.
            get;
            set;
        } = Guid.NewGuid().ToString();

        /// <summary>
        /// Gets or sets the session buffer size.
        /// </summary>
        public int SessionBufferMB
        {
            // Defaults to 64 * 4 = 256.
            get;
            set;
        } = SessionConfiguration.BufferSizeMB;

        /// <summary>
        /// Gets or sets the amount of flushing in mb.
        /// </summary>
        public double FlushBufferMB
        {
            get;
            // Defaults to 4; the session takes it in KB (* MegaBytes).
            set;
        } = SessionConfiguration.BufferQuantumKB;

        /// <summary>
        /// Static fields initialize in textual order, and instance defaults read them afterwards.
        /// BufferSizeMB must stay below BufferQuantumKB, or it would read 0.
        /// </summary>
        internal static readonly int MegaBytes = 1024;
        private static readonly int BufferQuantumKB = 4;
        private static readonly int BufferSizeMB = 64 * SessionConfiguration.BufferQuantumKB;
    }
}
