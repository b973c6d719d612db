/*
 * Tests the ETW collectors made by DataCollectorFactory against live.events in a fresh temporary
 * folder that WTF_STANDIN_DIR points to. The constructor creates the folder and sets the variable,
 * and Dispose clears it and deletes the folder after each test. File collectors write what their
 * sessions collect to .etl files, and GatherBuffer reads those back per provider. The real-time
 * collector hands each collected event to an IRealTimeDataConsumer. Environment variables are
 * process-wide, so these tests share one collection and never run alongside each other.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Etw.Core.Api.DataCollector.EtlFile;
using Etw.Core.Api.DataCollector.Factory;
using Etw.Core.Api.DataCollector.Generic.Configuration;
using Etw.Core.Api.DataCollector.RealTime.Consumer;
using Etw.Core.Api.DataCollector.RealTime.Data;
using Xunit;

namespace WtfBox.Net.Tests.EtwCore
{
    /// <summary>
    /// Sessions read the live event file of WTF_STANDIN_DIR, which these tests set: they share one collection.
    /// </summary>
    [Collection("WTF_STANDIN_DIR")]
    public class EtwCollectorTests : IDisposable
    {
        /// <summary>
        /// New random provider ids on every run. ProviderC is never enabled, so its events must be
        /// dropped.
        /// </summary>
        private static readonly Guid ProviderA = Guid.NewGuid(), ProviderB = Guid.NewGuid(), ProviderC = Guid.NewGuid();
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own folder.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly IDataCollectorFactory m_Factory = DataCollectorFactory.CreateNew();

        public EtwCollectorTests()
        {
            Directory.CreateDirectory(m_Folder);
            // Set before any collector starts, so its sessions work in this test's folder.
            Environment.SetEnvironmentVariable("WTF_STANDIN_DIR", m_Folder);
        }

        public void Dispose()
        {
            // Cleared before the folder is deleted, so nothing afterwards resolves files to a
            // removed folder.
            Environment.SetEnvironmentVariable("WTF_STANDIN_DIR", null);
            Directory.Delete(m_Folder, true);
        }

        private void AppendLive(params string[] events) => File.AppendAllLines(Path.Combine(m_Folder, "live.events"), events);

        private class Consumer : IRealTimeDataConsumer
        {
            /// <summary>
            /// A blocking collection lets Next wait for events added from another thread.
            /// </summary>
            internal readonly BlockingCollection<IRealTimeData> Received = new BlockingCollection<IRealTimeData>();

            public void ConsumeData(IRealTimeData data) => Received.Add(data);

            /// <summary>
            /// Throws instead of waiting forever, so a missing delivery fails the test within ten
            /// seconds.
            /// </summary>
            internal IRealTimeData Next() => Received.TryTake(out IRealTimeData data, TimeSpan.FromSeconds(10)) ? data : throw new TimeoutException();
        }

        /// <summary>
        /// Size 0 writes the single file given as FilePath. Size 1 writes size-limited files, named
        /// as expectedFile. The third case puts FilePath in a subfolder that does not exist before
        /// the start.
        /// </summary>
        [Theory]
        [InlineData(0, "trace.etl")]
        [InlineData(1, "trace(1).etl")]
        [InlineData(1, "trace/trace(1).etl")]
        public void FileSessionWritesWhatItCollectedToEtlFilesThatParseBackPerProvider(int fileMaxSizeMegaBytes, string expectedFile)
        {
            var manifest = Path.Combine(m_Folder, "b.man");
            File.WriteAllText(manifest, $"<instrumentationManifest><provider name=\"B\" guid=\"{{{ProviderB}}}\"/></instrumentationManifest>");
            // Appended before the start, so it lies before the session's starting offset and is
            // not collected; only id 1 of ProviderA comes back.
            AppendLive($"{ProviderA} 9 0 2024-01-01T00:00:00Z 00");
            var collector = m_Factory.GetEtlFileCollector(new FileDataConfiguration
            {
                FilePath = Path.Combine(m_Folder, Path.GetDirectoryName(expectedFile), "trace.etl"),
                FileMaxSizeMegaBytes = fileMaxSizeMegaBytes,
                ProvidersConfiguration = new[] { new ProviderConfiguration { ProviderId = ProviderA, EventsToIgnore = new[] { 2 } }, new ManifestProviderConfiguration { ProviderId = ProviderB, ManifestFilePath = manifest } },
            });

            collector.StartCollecting();
            // ProviderA's id 2 is in EventsToIgnore, and ProviderC has no configuration, so
            // neither is written.
            AppendLive($"{ProviderA} 1 0 2024-01-01T00:00:01Z 00", $"{ProviderA} 2 0 2024-01-01T00:00:01Z 00",
                $"{ProviderB} 5 1 2024-01-01T00:00:02Z 0102", $"{ProviderC} 7 0 2024-01-01T00:00:03Z 00");
            var files = collector.StopCollecting().ToList();

            Assert.Equal(new[] { Path.Combine(m_Folder, expectedFile) }, files);
            // A collector made without configuration serves only to read .etl files back.
            var reader = m_Factory.GetEtlFileCollector();
            Assert.Equal(1, reader.GatherBuffer(files[0], ProviderA).Single().Id);
            var buffer = reader.GatherBuffer(files[0], ProviderB).Single();
            // Id, version and UTC time come from the live line; "0102" becomes bytes 1 and 2.
            Assert.Equal((5, 1, new DateTime(2024, 1, 1, 0, 0, 2, DateTimeKind.Utc)), (buffer.Id, buffer.Version, buffer.SysDateTime));
            Assert.Equal(new byte[] { 1, 2 }, buffer.Data);
            Assert.Empty(reader.GatherBuffer(files[0], ProviderC));
        }

        [Fact]
        public void ReaderWithAManifestKeepsTheEventsWhoseNameHoldsAFilter()
        {
            // The reader looks for the manifest by its name under the assembly's folder.
            var manifestFolder = Path.Combine(AppContext.BaseDirectory, Guid.NewGuid().ToString());
            // Deleted in finally, so a failed assertion leaves no folder in the assembly's folder.
            Directory.CreateDirectory(manifestFolder);
            File.WriteAllText(Path.Combine(manifestFolder, "a.man"), $"<instrumentationManifest><provider name=\"A\" guid=\"{{{ProviderA}}}\"/></instrumentationManifest>");
            var etlFile = Path.Combine(m_Folder, "a.etl");
            // The .etl file is written directly: a header line, then two events of ProviderA with
            // ids 5 and 7.
            File.WriteAllLines(etlFile, new[] { "# etw-standin", $"{ProviderA} 5 0 2024-01-01T00:00:01Z 00", $"{ProviderA} 7 0 2024-01-01T00:00:02Z 00" });
            try
            {
                // The filter "ID(5)" keeps event 5 and drops event 7.
                var reader = m_Factory.GetEtlFileCollector(new EtlFileData { ManifestFilePath = Path.Combine(manifestFolder, "a.man"), Filters = { "ID(5)" } });
                Assert.Equal(5, reader.GatherBuffer(etlFile, ProviderA).Single().Id);
            }
            finally
            {
                Directory.Delete(manifestFolder, true);
            }
        }

        [Fact]
        public void RealTimeCollectorDeliversAppendedEventsOfItsProviderAndEnabledIds()
        {
            var consumer = new Consumer();
            var collector = m_Factory.GetRealTimeDataCollector(new RealTimeDataConfiguration
            {
                SessionConfiguration = { BufferFlushTime = TimeSpan.FromMilliseconds(10), FlushBufferMB = 0.5 },
                ProvidersConfiguration = new List<ProviderConfiguration> { new NonManifestProviderConfiguration { ProviderId = ProviderA, EventsToIgnore = new[] { 4 } } },
            });

            collector.StartCollecting(consumer);
            // ProviderA's id 4 is ignored and ProviderB is not enabled, so the consumer receives
            // id 3, then id 5.
            AppendLive($"{ProviderA} 4 0 2024-01-01T00:00:00Z 00", $"{ProviderB} 3 0 2024-01-01T00:00:00Z 00",
                $"{ProviderA} 3 0 2024-01-01T00:00:01Z 0200abcd", $"{ProviderA} 5 0 2024-01-01T00:00:02Z 7f");
            var (first, second) = (consumer.Next(), consumer.Next());
            collector.StopCollecting();

            Assert.Equal((ProviderA, 3), (first.ProviderGuid, first.EventId));
            // The delivered Data of the line "0200abcd" is its last two bytes, AB CD.
            Assert.Equal(new byte[] { 0xAB, 0xCD }, first.Data);
            Assert.Equal(5, second.EventId);
            Assert.Equal(new byte[] { 0x7F }, second.Data);
        }

        [Fact]
        public void CollectorsRefuseMissingProvidersAndUnusablePathsAsTheServicesExpect()
        {
            var noProviders = new List<ProviderConfiguration>();
            // Creating a collector with an empty provider list throws ArgumentException for both
            // kinds.
            Assert.Throws<ArgumentException>(() => m_Factory.GetEtlFileCollector(new FileDataConfiguration { ProvidersConfiguration = noProviders }));
            Assert.Throws<ArgumentException>(() => m_Factory.GetRealTimeDataCollector(new RealTimeDataConfiguration { ProvidersConfiguration = noProviders }));
            // Reading a file that does not exist gives no events rather than an exception.
            Assert.Empty(m_Factory.GetEtlFileCollector().GatherBuffer(Path.Combine(m_Folder, "missing.etl"), ProviderA));

            // A file name without a folder (UnisonService when db gives no temp path) cannot be created: the start throws.
            var collector = m_Factory.GetEtlFileCollector(new FileDataConfiguration { FilePath = "telemetry.etl", ProvidersConfiguration = new[] { new ManifestProviderConfiguration { ProviderId = ProviderA } } });
            // The failure surfaces from StartCollecting as an AggregateException, not from
            // creating the collector.
            Assert.Throws<AggregateException>(() => collector.StartCollecting());
        }
    }
}
