/*
 * Runs the API plug-in's jobs end to end. Each test starts the shipped host, calls endpoints
 * through host.CallAsync by service and endpoint name, and asserts on the answer's Result, Message
 * and Data fields. The ETW tests append lines to live.events in host.StandInFolder only after a
 * session has started, because a TraceEventSession takes the live file's length as its starting
 * offset when it is constructed. The counter, sensing, assert and dump tests check answer texts,
 * session bookkeeping and the folders written under host.UploadFolder. xUnit runs the tests of the
 * "Host" collection one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using WtfBox.Net.Tests.Host;
using Xunit;

namespace WtfBox.Net.Tests.ApiPlugin
{
    /// <summary>
    /// The jobs of the API plug-in (002), called through the gateway of the host started with the
    /// program's shipped plug-in configuration.
    /// </summary>
    [Collection("Host")]
    public class ApiPluginJobTests
    {
        /// <summary>
        /// Used both as the enabled provider and as the provider of the appended lines; lines of a
        /// provider the session has not enabled are dropped when it collects.
        /// </summary>
        private const string Provider = "0f8fad53-d9cb-469f-a165-01467728950e";

        [Fact]
        public async Task EtwSessionCollectsEventsToAnEtlFileThatParsesBack()
        {
            using var host = TestHost.StartShipped();
            var etlFile = Path.Combine(host.UploadFolder, "trace.etl");

            // The session name is the key of TraceEventSession's active sessions, and Data echoes
            // it back.
            var started = await host.CallAsync("ApiEtwService", "StartETWSession",
                $"{{\"SessionName\":\"s1\",\"FilePath\":\"{etlFile}\",\"Providers\":[{{\"ProviderId\":\"{Provider}\",\"EventsToIgnore\":[4]}}]}}");
            Assert.Equal("s1", started["Data"]);
            // Each line holds the provider, event id, version, UTC time and data as hex. Event 4
            // is in EventsToIgnore, so only event 3 reaches the file.
            File.AppendAllLines(Path.Combine(host.StandInFolder, "live.events"),
                new[] { $"{Provider} 3 1 2024-01-01T00:00:01Z 0a0b", $"{Provider} 4 0 2024-01-01T00:00:02Z 00" });
            // Stop flushes the collected lines. No multi-file size is given, so Data lists only
            // etlFile itself.
            var stopped = await host.CallAsync("ApiEtwService", "StopETWSession", "{\"SessionName\":\"s1\"}");
            Assert.Equal(new[] { etlFile }, stopped["Data"].ToObject<string[]>());

            var parsed = await host.CallAsync("ApiEtwService", "ParseEtlFiles",
                $"{{\"ParseData\":[{{\"EtlFilePath\":\"{etlFile}\",\"Providers\":[\"{Provider}\"]}}]}}");
            // Assert.Single holds because the ignored event 4 was never written.
            var parsedEvent = Assert.Single(parsed["Data"]["Events"]);
            Assert.Equal((3, 1), ((int)parsedEvent["EventId"], (int)parsedEvent["EventVersion"]));
            // The hex data "0a0b" from the live line comes back as bytes 10 and 11.
            Assert.Equal(new byte[] { 10, 11 }, parsedEvent["EventData"].ToObject<byte[]>());
            // The first stop ended and unregistered the session, so stopping it again answers
            // Result false.
            Assert.False((bool)(await host.CallAsync("ApiEtwService", "StopETWSession", "{\"SessionName\":\"s1\"}"))["Result"]);
        }

        [Fact]
        public async Task ConcurrentStartsOfOneSessionAllAnswerAndLeaveOneSessionToStop()
        {
            using var host = TestHost.StartShipped();

            // Four starts under one name race, each with its own file. A new TraceEventSession
            // stops any active session of the same name and takes its place, so only one stays
            // registered.
            var started = await Task.WhenAll(Enumerable.Range(0, 4).Select(i => host.CallAsync("ApiEtwService", "StartETWSession",
                $"{{\"SessionName\":\"s1\",\"FilePath\":\"{Path.Combine(host.UploadFolder, $"trace{i}.etl")}\",\"Providers\":[{{\"ProviderId\":\"{Provider}\",\"EventsToIgnore\":[]}}]}}")));
            // The answer's Message is passed as the assertion message, so a failed start shows the
            // service's reason.
            Assert.All(started, answer => Assert.True((bool)answer["Result"], (string)answer["Message"]));
            // Exactly one session is left: the first stop succeeds and the second finds nothing to
            // stop.
            Assert.True((bool)(await host.CallAsync("ApiEtwService", "StopETWSession", "{\"SessionName\":\"s1\"}"))["Result"]);
            Assert.False((bool)(await host.CallAsync("ApiEtwService", "StopETWSession", "{\"SessionName\":\"s1\"}"))["Result"]);
        }

        [Fact]
        public async Task LiveCounterSessionsAreStartedSampledCountedAndStopped()
        {
            using var host = TestHost.StartShipped();

            // StartRTSession takes an array of counters and answers the new session's id in Data,
            // which the later calls pass back.
            var sessionId = (string)(await host.CallAsync("ApiPcwService", "StartRTSession", "[{\"Name\":\"cpu\"},{\"Name\":\"disk\"}]"))["Data"];
            Assert.Equal("1", (await host.CallAsync("ApiPcwService", "CountRTSessions"))["Data"]);
            var session = $"{{\"SessionId\":\"{sessionId}\"}}";
            // This first sample answer is discarded. Only the second one is checked, where each
            // counter's Value is 2.
            await host.CallAsync("ApiPcwService", "GetRTSamples", session);
            var samples = (await host.CallAsync("ApiPcwService", "GetRTSamples", session))["Data"];
            // The single sample entry holds one value per counter, in the order the counters were
            // requested.
            Assert.Equal(new[] { "cpu", "disk" }, samples.Single().Select(value => (string)value["Counter"]["Name"]));
            Assert.Equal(new[] { 2, 2 }, samples.Single().Select(value => (int)value["Value"]));

            Assert.True((bool)(await host.CallAsync("ApiPcwService", "StopRTSession", session))["Result"]);
            Assert.False((bool)(await host.CallAsync("ApiPcwService", "StopRTSession", session))["Result"]);
            // A session with no counters still counts, so StopAllRTSessions reports exactly this
            // one; the earlier session had already been stopped.
            await host.CallAsync("ApiPcwService", "StartRTSession", "[]");
            Assert.Equal("1 sessions stopped.", (await host.CallAsync("ApiPcwService", "StopAllRTSessions"))["Data"]);
            // A stopped session id can no longer be sampled.
            Assert.False((bool)(await host.CallAsync("ApiPcwService", "GetRTSamples", session))["Result"]);
        }

        [Fact]
        public async Task RecordedCounterSessionIsSampledUntilStopped()
        {
            using var host = TestHost.StartShipped();

            Assert.True((bool)(await host.CallAsync("ApiPcwService", "StartSession", "{\"Counters\":[\"cpu\"]}"))["Result"]);
            // The recorded session was started with one counter, so Sample answers a single entry
            // that names it.
            var sample = Assert.Single((await host.CallAsync("ApiPcwService", "Sample"))["Data"]);
            Assert.Equal("cpu", (string)sample["Counter"]["Counters"][0]);
            Assert.True((bool)(await host.CallAsync("ApiPcwService", "StopSession"))["Result"]);
            // After StopSession there is no session to sample, so Result is false.
            Assert.False((bool)(await host.CallAsync("ApiPcwService", "Sample"))["Result"]);
        }

        [Fact]
        public async Task SensingCommandsReachTheSensingService()
        {
            using var host = TestHost.StartShipped();

            // Sensing is off until StartRecording; IsWifiSensingActive's Result then follows start
            // and stop.
            Assert.Equal("Wi-Fi sensing is not active.", (await host.CallAsync("ApiSensingService", "IsWifiSensingActive"))["Data"]);
            await host.CallAsync("ApiSensingService", "StartRecording");
            Assert.True((bool)(await host.CallAsync("ApiSensingService", "IsWifiSensingActive"))["Result"]);
            await host.CallAsync("ApiSensingService", "StopRecording");
            Assert.False((bool)(await host.CallAsync("ApiSensingService", "IsWifiSensingActive"))["Result"]);

            Assert.Equal("Auto recovery mode is on.", (await host.CallAsync("ApiSensingService", "EnableAutoRecoveryMode"))["Data"]);
            Assert.Equal("Auto recovery mode is off.", (await host.CallAsync("ApiSensingService", "DisableAutoRecoveryMode"))["Data"]);
            // The prefix set here, "run7_", is used for the sensing log's name in the next answer.
            Assert.Equal("Log prefix is run7_.", (await host.CallAsync("ApiSensingService", "SetLogPrefix", "run7_"))["Data"]);
            Assert.Equal("Test tag {\"Tag\":\"t1\"} written to run7_sensing.log.",
                (await host.CallAsync("ApiSensingService", "SetTestTagToSensingLog", "{\"Tag\":\"t1\"}"))["Data"]);
            await host.CallAsync("ApiSensingService", "SendDhcOpenSensor");
            await host.CallAsync("ApiSensingService", "SendDhcByID", "42");
            // "3 so far" counts this send together with SendDhcOpenSensor and SendDhcByID above,
            // all on the same host.
            Assert.Equal("DHC 0102 sent (3 so far).", (await host.CallAsync("ApiSensingService", "SendDhc", "0102"))["Data"]);
            Assert.False((bool)(await host.CallAsync("ApiSensingService", "IsRealsenseExist"))["Result"]);
        }

        [Fact]
        public async Task AssertsCollectADebugFolderWhoseAnnouncementReleasesTheNextAssert()
        {
            using var host = TestHost.StartShipped();

            var fwAssert = await host.CallAsync("ApiAssertService", "TriggerFwAssert");
            Assert.Equal("Successfully executed trigger_nmi.", fwAssert["Message"]);
            var driverAssert = await host.CallAsync("ApiAssertService", "TriggerDriverAssert");
            Assert.True((bool)driverAssert["Result"], (string)driverAssert["Message"]);
            // Each assert leaves one folder under UploadFolder, and the sixth '_'-separated part
            // of its name is a code. Sorting makes the check independent of which folder was
            // created first.
            Assert.Equal(new[] { "5002", "5010" }, Directory.GetDirectories(host.UploadFolder)
                .Select(folder => Path.GetFileName(folder).Split('_')[5]).OrderBy(code => code));
            // A publish of "another_day" through the gateway must answer OK after both asserts.
            Assert.Equal(HttpStatusCode.OK, (await host.PostAsync("publish", "another_day", "{}")).Status);
        }

        [Fact]
        public async Task ClientDumpCollectsADebugFolder()
        {
            using var host = TestHost.StartShipped();

            var dump = await host.CallAsync("ApiClientService", "Dump");

            Assert.True((bool)dump["Result"]);
            // Data is the path of the folder the dump was collected into. It must exist and lie
            // under UploadFolder.
            Assert.True(Directory.Exists((string)dump["Data"]));
            Assert.StartsWith(host.UploadFolder, (string)dump["Data"]);
        }
    }
}
