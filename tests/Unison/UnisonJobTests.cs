/*
 * End-to-end tests that start the host with the shipped plug-in configuration, call UnisonService
 * endpoints through its gateway, and feed events by appending lines to live.events in the host's
 * StandInFolder. Each event line starts with a provider id and an event id. The tests check that a
 * monitored event produces a firmware dump, and that telemetry writes an .etl file to the folder
 * db.json gives or to the working directory, including when the host is disposed mid-collection.
 * They also check that start and stop calls made out of turn are refused with fixed messages. The
 * Host collection keeps xUnit from running these tests in parallel with the other host tests.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using WtfBox.Net.Tests.Host;
using Xunit;

namespace WtfBox.Net.Tests.Unison
{
    /// <summary>
    /// The Unison jobs (003), called through the gateway of the host started with the shipped plug-in configuration.
    /// </summary>
    [Collection("Host")]
    public class UnisonJobTests
    {
        /// <summary>
        /// The first id marks events the monitor turns into a dump; the second is the provider that
        /// telemetry collects.
        /// </summary>
        private const string UnisonProvider = "0f8fad53-d9cb-469f-a165-01467728950e";
        private const string TelemetryProvider = "11efbc79-6274-4ad0-a9e7-0a8f243c4ee6";

        /// <summary>
        /// Every UnisonService answer carries Result and Message. Returning both as a tuple lets a
        /// test compare the pair in one assert.
        /// </summary>
        private static async Task<(bool Result, string Message)> CallAsync(TestHost host, string endPointUrl)
        {
            var answer = await host.CallAsync("UnisonService", endPointUrl);
            return ((bool)answer["Result"], (string)answer["Message"]);
        }

        [Fact]
        public async Task TheMonitorTurnsAnEventWithId3IntoADumpByPrinerel()
        {
            // The setup callback writes fw_dump.bin with the text "memory", so the collected copy
            // can be recognised by its content.
            using var host = TestHost.StartShipped(standIn => File.WriteAllText(Path.Combine(standIn, "fw_dump.bin"), "memory"));
            var collected = Path.Combine(host.LogFolder, "prinerel2g", "log");

            Assert.True((await CallAsync(host, "UnisonStartMonitor")).Result);
            File.AppendAllLines(Path.Combine(host.StandInFolder, "live.events"), new[] { $"{UnisonProvider} 3 0 2024-01-01T00:00:01Z 00" });
            // Collection happens in the background. The loop polls up to 100 times at 100 ms,
            // about 10 s, until some fw_dump_* file exists anywhere under prinerel2g/log.
            for (int tries = 0; tries < 100 && !(Directory.Exists(collected) && Directory.GetFiles(collected, "fw_dump_*", SearchOption.AllDirectories).Length > 0); tries++)
                await Task.Delay(100);
            // Single also requires that exactly one dump was collected.
            Assert.Equal("memory", File.ReadAllText(Assert.Single(Directory.GetFiles(collected, "fw_dump_*", SearchOption.AllDirectories))));
            Assert.True((await CallAsync(host, "UnisonStopMonitor")).Result);
        }

        [Fact]
        public async Task TelemetryCollectsItsProviderToAnEtlInTheFolderThatDbGives()
        {
            // The setup callback sets this path; the test reads it only after the host has
            // started.
            string telemetryFolder = null;
            using var host = TestHost.StartShipped(standIn =>
            {
                telemetryFolder = Path.Combine(standIn, "telemetry");
                // temp_output_path in db.json is the folder where telemetry writes its .etl file.
                File.WriteAllText(Path.Combine(standIn, "db.json"), new JObject { ["temp_output_path"] = telemetryFolder }.ToString());
            });

            Assert.True((await CallAsync(host, "UnisonStartMonitor")).Result);
            // Telemetry is started only after the monitor; StartsAndStopsAreRefusedOutOfTurn
            // expects it to be refused while the monitor is stopped.
            Assert.True((await CallAsync(host, "UnisonTelemetryStartCollect")).Result);
            File.AppendAllLines(Path.Combine(host.StandInFolder, "live.events"), new[] { $"{TelemetryProvider} 7 0 2024-01-01T00:00:01Z 0102" });
            Assert.True((await CallAsync(host, "UnisonTelemetryStopCollect")).Result);
            Assert.True((await CallAsync(host, "UnisonStopMonitor")).Result);

            // The file is looked for only after both stops. Exactly one file with the prefix must
            // exist, and it must contain the provider and event id from the event line.
            var etlFile = Assert.Single(Directory.GetFiles(telemetryFolder, "prinerel-unison-telemetry_*.etl"));
            Assert.Contains($"{TelemetryProvider} 7 0", File.ReadAllText(etlFile));
        }

        [Fact]
        public async Task TelemetryStillCollectingIsWrittenWhenTheServiceStops()
        {
            // The folder is created before the host so it outlives the host's disposal and can be
            // checked and then deleted.
            var telemetryFolder = Directory.CreateTempSubdirectory().FullName;
            // The block ends while telemetry is still collecting. Disposing the host must still
            // leave an .etl file with the event in it.
            using (var host = TestHost.StartShipped(standIn => File.WriteAllText(Path.Combine(standIn, "db.json"), new JObject { ["temp_output_path"] = telemetryFolder }.ToString())))
            {
                Assert.True((await CallAsync(host, "UnisonStartMonitor")).Result);
                Assert.True((await CallAsync(host, "UnisonTelemetryStartCollect")).Result);
                File.AppendAllLines(Path.Combine(host.StandInFolder, "live.events"), new[] { $"{TelemetryProvider} 7 0 2024-01-01T00:00:01Z 0102" });
            }

            Assert.Contains($"{TelemetryProvider} 7 0", File.ReadAllText(Assert.Single(Directory.GetFiles(telemetryFolder, "*.etl"))));
            Directory.Delete(telemetryFolder, true);
        }

        [Fact]
        public async Task StartsAndStopsAreRefusedOutOfTurn()
        {
            using var host = TestHost.StartShipped();

            // Each refusal has its own message: stopping a monitor never started, starting
            // telemetry without a monitor, stopping telemetry that never ran, and starting the
            // monitor twice.
            Assert.Equal((false, "Unison monitor already stopped"), await CallAsync(host, "UnisonStopMonitor"));
            Assert.Equal((false, "Unison telemetry cannot be started"), await CallAsync(host, "UnisonTelemetryStartCollect"));
            Assert.Equal((false, "Unison telemetry collector already stopped"), await CallAsync(host, "UnisonTelemetryStopCollect"));
            await CallAsync(host, "UnisonStartMonitor");
            Assert.Equal((false, "Unison monitor already started"), await CallAsync(host, "UnisonStartMonitor"));
            await CallAsync(host, "UnisonStopMonitor");
        }

        [Fact]
        public async Task TelemetryGoesToTheWorkingDirectoryWhenDbHasNoFolder()
        {
            using var host = TestHost.StartShipped();
            // Files already in the working directory are recorded so the new one can be told apart
            // and deleted without touching the rest.
            var before = Directory.GetFiles(Environment.CurrentDirectory, "prinerel-unison-telemetry_*.etl");

            await CallAsync(host, "UnisonStartMonitor");
            Assert.True((await CallAsync(host, "UnisonTelemetryStartCollect")).Result);
            await CallAsync(host, "UnisonTelemetryStopCollect");
            await CallAsync(host, "UnisonStopMonitor");

            var made = Directory.GetFiles(Environment.CurrentDirectory, "prinerel-unison-telemetry_*.etl");
            // Exactly one file may be new; any other new match fails the test.
            var etlFile = Assert.Single(made, file => Array.IndexOf(before, file) < 0);
            File.Delete(etlFile);
        }
    }
}
