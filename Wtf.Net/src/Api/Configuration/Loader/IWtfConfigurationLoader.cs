/*
 * Declares loading a configuration object of a chosen class type from a JSON file path.
 */
namespace Wtf.Net.Api.Configuration.Loader
{

    public interface IWtfConfigurationLoader<out TWtfConfigObjectType> where TWtfConfigObjectType : class
    {

        TWtfConfigObjectType GetConfigurationFromJson(string configFilePath);

    }

}
