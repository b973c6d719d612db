/*
 * Unit test for WiFiCoreService's one-dump-at-a-time guard. It uses a driver whose Dump blocks
 * until the test releases it and then throws. Dump must report Result true while the driver is
 * still working, refuse a second call with a fixed message, and accept a new dump once the first
 * has ended by failing.
 */
using System;
using System.IO;
using System.Threading;
using Prinerel.Plugin.Net.WiFi.WiFiCore;
using WiFi.Core.Api.Service.Linux;
using Xunit;

namespace WtfBox.Net.Tests.WiFi
{
    public class WiFiCoreDumpTests
    {
        /// <summary>
        /// A driver whose dump waits for the gate and then fails.
        /// </summary>
        private sealed class FailingDriver : ILinuxWiFiDriverService
        {
            /// <summary>
            /// The gate starts unset, so Dump blocks until the test calls Set.
            /// </summary>
            internal ManualResetEventSlim Gate { get; } = new();

            public string Dump()
            {
                Gate.Wait();
                throw new IOException("device gone");
            }

            public byte[] GetTlvs() => throw new IOException("device gone");

            public void Dispose()
            {
            }
        }

        [Fact]
        public void ADumpInProgressRefusesTheNextUntilItEndsEvenByFailing()
        {
            var driver = new FailingDriver();
            var service = new WiFiCoreService(driver, TimeSpan.FromSeconds(1));

            Assert.True(service.Dump().Result);
            // The first dump is still blocked on the gate, so this call hits the in-progress
            // guard.
            Assert.Equal("Error: Another Dump is already in progress.", service.Dump().Message);

            // Releasing the gate lets the pending dump end by throwing. The next Dump must be
            // accepted, so a failure also has to clear the in-progress state.
            driver.Gate.Set();
            Assert.True(service.Dump().Result);
        }
    }
}
