/*
 * Unit tests for the configuration side. JsonValidator accepts a plug-in configuration only when
 * it is not null and some property is set. WtfConfigurationLoader reads gateway settings from a
 * JSON file and returns null for a missing file or an empty object. WtfPluginLoader creates
 * service instances only for the listed types in assemblies it can load.
 */
using System.IO;
using System.Linq;
using Wtf.Net.Api.Configuration.Loader;
using Wtf.Net.Api.Configuration.Plugin;
using Wtf.Net.Api.Configuration.Wtf;
using Wtf.Net.Api.Validator;
using Wtf.Net.Imp.Loader;
using Xunit;

namespace WtfBox.Net.Tests.WtfNet
{
    public class ConfigurationAndLoaderTests
    {
        [Fact]
        public void ValidatorNeedsAtLeastOneSetProperty()
        {
            var validator = JsonValidator<WtfPluginConfiguration>.CreateNew();

            Assert.False(validator.IsValidJson(null));
            // An object with every property left at its default is invalid; an empty but non-null
            // PluginEntries array is enough to pass.
            Assert.False(validator.IsValidJson(new WtfPluginConfiguration()));
            Assert.True(validator.IsValidJson(new WtfPluginConfiguration { PluginEntries = new WtfPluginEntry[0] }));
        }

        [Fact]
        public void LoaderReturnsNullForAMissingFileOrAnEmptyObject()
        {
            var loader = WtfConfigurationLoader<WtfConfiguration>.CreateNew();
            var path = Path.GetTempFileName();
            try
            {
                // A path that does not exist and a file holding only {} both give null rather than
                // an empty configuration.
                Assert.Null(loader.GetConfigurationFromJson(path + ".missing"));

                File.WriteAllText(path, "{}");
                Assert.Null(loader.GetConfigurationFromJson(path));

                // The port is a JSON string and comes back as the string "8082".
                File.WriteAllText(path, "{\"gtw\":{\"port\":\"8082\",\"prefix_api\":\"api\"}}");
                Assert.Equal("8082", loader.GetConfigurationFromJson(path).GateWayConfig.Port);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void PluginLoaderSkipsABadEntryAndCreatesOnlyTheListedTypes()
        {
            // This test assembly serves as the plug-in, and only ShapesService is listed from it.
            var thisAssembly = typeof(ConfigurationAndLoaderTests).Assembly.Location;
            var configuration = new WtfPluginConfiguration
            {
                PluginEntries = new[]
                {
                    new WtfPluginEntry { PluginPath = "no-such-plugin.dll", PluginTypes = new[] { "X" } },
                    new WtfPluginEntry
                    {
                        PluginPath = thisAssembly,
                        PluginTypes = new[] { typeof(ServiceHandlersTests.ShapesService).FullName }
                    }
                }
            };

            using var loader = (WtfPluginLoader)WtfPluginLoader.CreateNew();
            // The first entry's missing dll must be skipped without stopping the load; ToList
            // makes the load run here.
            var services = loader.LoadAllPlugins(configuration).ToList();

            Assert.IsType<ServiceHandlersTests.ShapesService>(Assert.Single(services));
            // A configuration with no entries yields no services.
            Assert.Empty(loader.LoadAllPlugins(new WtfPluginConfiguration()));
        }
    }
}
