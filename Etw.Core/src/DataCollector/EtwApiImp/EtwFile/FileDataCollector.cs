/*
 * Records a live ETW session into an ETL file and returns the files written when collection stops.
 * StartCollecting clears the stop event and starts the base task, whose ProcessData blocks on that
 * event. StopCollecting stops the session, releases the task and then lists the .etl files in the
 * target directory. When a multi-file size is set, the base capture file is deleted and each other
 * .etl file is renamed so its suffix is in parentheses.
 */
namespace Etw.Core.DataCollector.EtwApiImp.EtwFile
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Api.DataCollector.EtwFile;
    using Api.DataCollector.Generic.Configuration;
    using Base;
    using Log;
    internal class FileDataCollector : DataCollectorBase, IFileDataCollector
    {
        private readonly FileDataConfiguration m_FileDataConfiguration;
        /// <summary>
        /// Holds ProcessData until StopCollecting; it is reset on each start so it blocks again
        /// after a restart.
        /// </summary>
        private readonly ManualResetEventSlim m_StopManualResetEventSlim;
        internal FileDataCollector(FileDataConfiguration fileDataConfiguration)
            : base(fileDataConfiguration)
        {
            m_FileDataConfiguration = fileDataConfiguration;
            m_StopManualResetEventSlim = new ManualResetEventSlim();
        }
        /// <summary>
        /// Resetting before Start means that ProcessData on the new task waits for the next
        /// StopCollecting.
        /// </summary>
        public void StartCollecting()
        {
            m_StopManualResetEventSlim.Reset();
            Start();
        }
        public IEnumerable<string> StopCollecting()
        {
            // Stopping comes first, so the session is flushed and stopped through OnDisposing and
            // the base disposal while ProcessData still blocks.
            Stop();
            // Releases ProcessData, so the collector task ends; the next start resets the event.
            m_StopManualResetEventSlim.Set();
            var directoryPath = Path.GetDirectoryName(m_FileDataConfiguration.FilePath);
            if (!Directory.Exists(directoryPath))
            {
                return Enumerable.Empty<string>();
            }
            // Collects every .etl file in the directory, including files this session did not
            // produce.
            var fileCollection = Directory.GetFiles(directoryPath, "*.etl");
            // A size of 0 returns the list as found, with no deleting or renaming; the same value
            // is passed to MultiFileMB when the session is created.
            if (m_FileDataConfiguration.FileMaxSizeMegaBytes == 0)
            {
                return fileCollection;
            }
            // In multi-file mode the file at FilePath is deleted and also excluded below, so only
            // the numbered pieces are returned.
            if (File.Exists(m_FileDataConfiguration.FilePath))
            {
                File.Delete(m_FileDataConfiguration.FilePath);
            }
            // Files whose rename fails come back as null and are filtered out.
            fileCollection = fileCollection
                .Where((etlFile) => Path.GetFileName(etlFile) != Path.GetFileName(m_FileDataConfiguration.FilePath))
                .Select(RenameCaptureFilesAndGet)
                .Where((renamedFile) => !string.IsNullOrEmpty(renamedFile))
                .ToArray();
            return fileCollection;
        }
        protected override void CreateTraceEventSession()
        {
            // When FilePath does not exist yet, its directory and an empty file are created first.
            if (!File.Exists(m_FileDataConfiguration.FilePath))
            {
                var directoryPath = Path.GetDirectoryName(m_FileDataConfiguration.FilePath);
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }
                using (File.Create(m_FileDataConfiguration.FilePath)){}
            }
            // FlushBufferMB is scaled by SessionConfiguration.MegaBytes into BufferQuantumKB,
            // while the other sizes come straight from the configuration.
            TraceEventSession = new Microsoft.Diagnostics.Tracing.Session.TraceEventSession(GenericDataConfiguration.SessionConfiguration.SessionName, m_FileDataConfiguration.FilePath)
            {
                CpuSampleIntervalMSec = 0.125F,
                CircularBufferMB = GenericDataConfiguration.SessionConfiguration.CircularBufferMB,
                BufferQuantumKB = (int)(GenericDataConfiguration.SessionConfiguration.FlushBufferMB * SessionConfiguration.MegaBytes),
                BufferSizeMB = GenericDataConfiguration.SessionConfiguration.SessionBufferMB, EnableProviderTimeoutMSec = 0,
                MultiFileMB = m_FileDataConfiguration.FileMaxSizeMegaBytes
            };
        }
        protected override bool ProcessData()
        {
            // Blocks the collector task until StopCollecting; returning false tells the base loop
            // not to start another session.
            m_StopManualResetEventSlim.Wait();
            return false;
        }
        protected override void OnDisposing()
        {
            // Called before the session is stopped, so buffered events reach the file.
            TraceEventSession?.Flush();
        }
        /// <summary>
        /// Moves a piece named as the base name plus a suffix to base name(suffix).etl in the
        /// configured directory. Example: FilePath C:\cap\trace.etl and piece C:\cap\trace5.etl
        /// give the suffix 5 and the new name C:\cap\trace(5).etl. Any exception, such as a target
        /// that already exists, is logged and null is returned.
        /// </summary>
        private string RenameCaptureFilesAndGet(string capturesFile)
        {
            try
            {
                var fileNameWithOutExt = Path.GetFileNameWithoutExtension(m_FileDataConfiguration.FilePath);
                // IndexOf searches from the file name on, so a directory containing the base name
                // does not shift the start index.
                var indexStart = capturesFile.IndexOf(fileNameWithOutExt, capturesFile.Length - Path.GetFileName(capturesFile).Length, System.StringComparison.InvariantCultureIgnoreCase) + fileNameWithOutExt.Length;
                var indexEnd = capturesFile.LastIndexOf(".etl", System.StringComparison.InvariantCultureIgnoreCase);
                var suffix = capturesFile.Substring(indexStart, indexEnd - indexStart);
                var file = Path.Combine(Path.GetDirectoryName(m_FileDataConfiguration.FilePath),
                    $"{fileNameWithOutExt}({suffix}).etl");
                File.Move(capturesFile, file);
                return file;
            }
            catch (System.Exception ex)
            {
                InternalLog.LogError(ex.ToString());
            }
            return null;
        }
    }
}
