using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Wtf.Net.Api.Configuration.Loader;
using Wtf.Net.Api.Configuration.Plugin;
using Wtf.Net.Api.Configuration.Wtf;
using Wtf.Net.Api.Host;
using Xunit;

namespace WtfBox.Net.Tests.Host
{

    /// <summary>
    /// Tests that start a host run one at a time: the native runtime is one per process.
    /// </summary>
    [CollectionDefinition("Host", DisableParallelization = true)]
    public class HostCollection
    {
    }

    /// <summary>
    /// The real WtfHost on the runtime stand-in, started with a configuration written to a temporary
    /// folder: the gateway on a free port (or the one given), html_root, upload_folder, the
    /// stand-ins' WTF_STANDIN_DIR and CHROME_LOG_DIR in that folder, and the given plug-ins. Dispose stops the host and
    /// removes the folder.
    /// </summary>
    internal sealed class TestHost : IDisposable
    {

        private readonly string m_Folder;
        private readonly HttpClient m_HttpClient;

        internal IWtfHost Host { get; }

        internal int Port { get; }

        internal string HtmlRoot => Path.Combine(m_Folder, "html");

        internal string UploadFolder => Path.Combine(m_Folder, "upload");

        internal string StandInFolder => Path.Combine(m_Folder, "standin");

        /// <summary>
        /// CHROME_LOG_DIR: where WiFiCoreService keeps prinerel2g/ (else /var/log).
        /// </summary>
        internal string LogFolder => Path.Combine(m_Folder, "log");

        /// <summary>
        /// Each plug-in is a dll path with the full names of the service types to deploy from it.
        /// </summary>
        internal static TestHost Start(params (string PluginPath, string[] PluginTypes)[] plugins)
        {
            return Start(new WtfPluginConfiguration
            {
                PluginEntries = plugins.Select(plugin => new WtfPluginEntry { PluginPath = plugin.PluginPath, PluginTypes = plugin.PluginTypes }).ToList()
            });
        }

        /// <summary>
        /// The program's shipped plug-in configuration; prepare writes the stand-ins' data into
        /// the stand-in folder before the services start.
        /// </summary>
        internal static TestHost StartShipped(Action<string> prepare = null, int port = 0)
        {
            return Start(WtfConfigurationLoader<WtfPluginConfiguration>.CreateNew()
                .GetConfigurationFromJson(Path.Combine(AppContext.BaseDirectory, "config", "plugins.json")), prepare, port);
        }

        private static TestHost Start(WtfPluginConfiguration plugins, Action<string> prepare = null, int port = 0)
        {
            var testHost = new TestHost(plugins, port);
            prepare?.Invoke(testHost.StandInFolder);
            testHost.Host.Start();
            return testHost;
        }

        private TestHost(WtfPluginConfiguration plugins, int port)
        {
            m_Folder = Directory.CreateTempSubdirectory("wtfhost").FullName;
            Port = port == 0 ? GetFreePort() : port;
            Directory.CreateDirectory(StandInFolder);
            Environment.SetEnvironmentVariable("WTF_STANDIN_DIR", StandInFolder);
            Environment.SetEnvironmentVariable("CHROME_LOG_DIR", LogFolder);

            var wtfConfigPath = WriteJson("wtf.json", new
            {
                gtw = new { port = Port.ToString(), prefix_api = "api", html_root = HtmlRoot, upload_folder = UploadFolder }
            });

            Host = WtfHost.CreateNew(
                new WtfFileConfiguration
                {
                    ConfigFilePath = wtfConfigPath,
                    WtfConfiguration = WtfConfigurationLoader<WtfConfiguration>.CreateNew().GetConfigurationFromJson(wtfConfigPath)
                },
                plugins);
            m_HttpClient = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{Port}/api/") };
        }

        /// <summary>
        /// POSTs the body to /api/&lt;service&gt;/&lt;endPointUrl&gt; (service "publish" publishes on the
        /// channel endPointUrl) and returns the status and the answer's text.
        /// </summary>
        internal async Task<(HttpStatusCode Status, string Text)> PostAsync(string service, string endPointUrl, string body)
        {
            using var response = await m_HttpClient.PostAsync($"{service}/{endPointUrl}", new StringContent(body, Encoding.UTF8));
            return (response.StatusCode, await response.Content.ReadAsStringAsync());
        }

        public void Dispose()
        {
            Host.Stop();
            m_HttpClient.Dispose();
            Environment.SetEnvironmentVariable("WTF_STANDIN_DIR", null);
            Environment.SetEnvironmentVariable("CHROME_LOG_DIR", null);
            Directory.Delete(m_Folder, true);
        }

        private string WriteJson(string fileName, object content)
        {
            var path = Path.Combine(m_Folder, fileName);
            File.WriteAllText(path, JsonConvert.SerializeObject(content));
            return path;
        }

        private static int GetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

    }

}
