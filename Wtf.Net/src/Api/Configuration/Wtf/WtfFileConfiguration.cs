/*
 * Pairs a configuration file path, which WtfHost passes to the native start call, with its parsed
 * configuration.
 */
namespace Wtf.Net.Api.Configuration.Wtf
{

    public class WtfFileConfiguration
    {

        public string ConfigFilePath { get; set; }

        public WtfConfiguration WtfConfiguration { get; set; }

    }

}
