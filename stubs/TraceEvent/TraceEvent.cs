// Stand-in for the TraceEvent package's event (Microsoft.Diagnostics.Tracing.TraceEvent, package
// Microsoft.Diagnostics.Tracing.TraceEvent), compiled instead of the package where ETW does not exist (not Windows).
// An event is one line of a stand-in event file: `<providerGuid> <eventId> <version> <ISO-8601 time> <payload hex>`,
// after the marker line `# etw-standin`. Live events are appended to `live.events` in the folder named by
// WTF_STANDIN_DIR (default: `standin` beside the program). Payload fields are not decoded (no manifests).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Diagnostics.Tracing
{
    internal enum TraceEventLevel { Always, Critical, Error, Warning, Informational, Verbose }
    internal enum TraceEventSourceType { MergeAll, FileOnly, Session }
    internal enum EventFilterResponse { RejectEvent, RejectProvider, AcceptEvent }

    /// <summary>
    /// One event: its provider, id, version, time and raw payload.
    /// </summary>
    internal class TraceEvent
    {
        private readonly byte[] m_Data;

        internal TraceEvent(Guid providerGuid, int id, int version, DateTime timeStamp, byte[] data)
        {
            (ProviderGuid, ID, Version, TimeStamp, m_Data) = (providerGuid, id, version, timeStamp, data);
        }

        public Guid ProviderGuid { get; }
        public int ID { get; }
        public int Version { get; }
        public DateTime TimeStamp { get; }
        public string[] PayloadNames => Array.Empty<string>();
        public object PayloadByName(string propertyName) => null;
        public byte[] EventData() => m_Data.ToArray();
    }

    /// <summary>
    /// The stand-in event file format and the live event file.
    /// </summary>
    internal static class StandInEventFile
    {
        internal const string Marker = "# etw-standin";
        internal static string LiveFilePath => Path.Combine(Environment.GetEnvironmentVariable("WTF_STANDIN_DIR") ?? Path.Combine(AppContext.BaseDirectory, "standin"), "live.events");

        internal static TraceEvent Parse(string line)
        {
            var fields = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return new TraceEvent(Guid.Parse(fields[0]), int.Parse(fields[1], CultureInfo.InvariantCulture), int.Parse(fields[2], CultureInfo.InvariantCulture),
                DateTime.Parse(fields[3], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind), Convert.FromHexString(fields.Length > 4 ? fields[4] : string.Empty));
        }

        /// <summary>
        /// The events of an event file; a file without the marker line is not one.
        /// </summary>
        internal static List<TraceEvent> ReadFile(string path)
        {
            var lines = File.ReadAllLines(path);
            if (lines.FirstOrDefault() != Marker)
                throw new InvalidDataException($"{path} is not an event file (no '{Marker}' line).");
            return lines.Skip(1).Where(IsEvent).Select(Parse).ToList();
        }

        /// <summary>
        /// The complete lines appended to a file since offset; offset moves past them.
        /// </summary>
        internal static List<string> ReadAppended(string path, ref long offset)
        {
            if (!File.Exists(path))
                return new List<string>();
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                var bytes = new byte[stream.Length - offset];
                stream.Position = offset;
                stream.ReadExactly(bytes);
                var end = Array.LastIndexOf(bytes, (byte)'\n') + 1;
                offset += end;
                return Encoding.UTF8.GetString(bytes, 0, end).Split('\n', StringSplitOptions.TrimEntries).Where(IsEvent).ToList();
            }
        }

        private static bool IsEvent(string line) => line.Trim().Length > 0 && !line.StartsWith('#');
    }
}
