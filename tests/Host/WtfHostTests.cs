/*
 * Checks the host itself with the two test services deployed from this test assembly. It covers
 * the gateway's start and stop, every endpoint shape, a call from one service to another through
 * its proxy, event publishing, and error statuses. Each test starts its own host on a free port
 * and disposes it, so notes kept by HostTest never carry over between tests.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WtfBox.Net.Tests.Host
{

    [Collection("Host")]
    public class WtfHostTests
    {

        private static TestHost StartTestServices()
        {
            // The plug-in dll is this test assembly itself, and both service types are given by
            // full name.
            return TestHost.Start((typeof(HostTestService).Assembly.Location,
                new[] { typeof(HostTestService).FullName, typeof(HostTestCallerService).FullName }));
        }

        [Fact]
        public async Task StartServesTheGatewayOnceAndStopClosesIt()
        {
            using var host = StartTestServices();
            // Start is called again on a host that TestHost already started; the gateway calls
            // below must still work.
            host.Host.Start();

            // gtw/html_root is answered by the gateway rather than a plug-in and echoes the html
            // folder written into the configuration.
            var (status, text) = await host.PostAsync("gtw", "html_root", "");
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(host.HtmlRoot, JObject.Parse(text)["html_root"].ToString());

            // Stopped here and again in Dispose; after this first stop the port must refuse
            // connections.
            host.Host.Stop();
            using var client = new TcpClient();
            Assert.Throws<SocketException>(() => client.Connect(IPAddress.Loopback, host.Port));
        }

        [Fact]
        public async Task EndpointsOfEveryShapeAnswerThroughTheGateway()
        {
            using var host = StartTestServices();

            Assert.Equal((HttpStatusCode.OK, "5"), await host.PostAsync("HostTest", "add", "{\"A\":2,\"B\":3}"));
            Assert.Equal((HttpStatusCode.OK, ""), await host.PostAsync("HostTest", "note", "first"));
            // An endpoint without a parameter ignores the body.
            Assert.Equal((HttpStatusCode.OK, "[\"first\"]"), await host.PostAsync("HostTest", "notes", "ignored"));
            Assert.Equal(HttpStatusCode.OK, (await host.PostAsync("HostTest", "forget", "")).Status);
            Assert.Equal("[]", (await host.PostAsync("HostTest", "notes", "")).Text);
        }

        [Fact]
        public async Task ServiceCallsAnotherThroughItsProxy()
        {
            using var host = StartTestServices();

            Assert.Equal((HttpStatusCode.OK, "10"), await host.PostAsync("HostTestCaller", "relay", "{\"A\":2,\"B\":3}"));
            // A single note, relay's own; the JSON quotes it arrived with are escaped once more in
            // this answer.
            Assert.Equal("[\"\\\"relayed 2\\\"\"]", (await host.PostAsync("HostTest", "notes", "")).Text);
        }

        [Fact]
        public async Task PublishedEventsReachTheSubscriber()
        {
            using var host = StartTestServices();

            // Publishing through the gateway reports one subscriber, HostTest.OnEvent. 1+2 gives
            // "event 3", and the announce of 3+4 then gives "event 7", in that order.
            Assert.Equal((HttpStatusCode.OK, "{\"channel\":\"host_test_channel\",\"subscribers\":1}"),
                await host.PostAsync("publish", HostTestService.Channel, "{\"A\":1,\"B\":2}"));
            Assert.Equal(HttpStatusCode.OK, (await host.PostAsync("HostTestCaller", "announce", "{\"A\":3,\"B\":4}")).Status);
            Assert.Equal("[\"event 3\",\"event 7\"]", (await host.PostAsync("HostTest", "notes", "")).Text);
        }

        [Fact]
        public async Task UnknownServicesAnswer404AndFailingEndpoints500()
        {
            using var host = StartTestServices();

            // An unknown service and an unknown endpoint of a known service both give 404.
            Assert.Equal(HttpStatusCode.NotFound, (await host.PostAsync("Missing", "add", "{}")).Status);
            Assert.Equal(HttpStatusCode.NotFound, (await host.PostAsync("HostTest", "missing", "{}")).Status);
            var (status, text) = await host.PostAsync("HostTest", "fail", "input");
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Contains("failed on input", text);
            // A body that is not JSON for an object parameter fails with 500.
            Assert.Equal(HttpStatusCode.InternalServerError, (await host.PostAsync("HostTest", "add", "not json")).Status);
        }

    }

}
