/*
 * Reads a JSON file into a configuration object and returns it only when the validator accepts it.
 * A missing file or a rejected object yields null.
 */
using System.IO;
using Newtonsoft.Json;
using Wtf.Net.Api.Validator;

namespace Wtf.Net.Api.Configuration.Loader
{

    public class WtfConfigurationLoader<TWtfConfigObjectType> : IWtfConfigurationLoader<TWtfConfigObjectType>
        where TWtfConfigObjectType : class
    {

        private readonly IJsonValidator<TWtfConfigObjectType> m_JsonValidator;

        /// <summary>
        /// Pairs the loader with the reflection-based JsonValidator; the internal constructor lets
        /// another validator be passed in.
        /// </summary>
        public static IWtfConfigurationLoader<TWtfConfigObjectType> CreateNew()
        {
            return new WtfConfigurationLoader<TWtfConfigObjectType>(new JsonValidator<TWtfConfigObjectType>());
        }

        internal WtfConfigurationLoader(
            IJsonValidator<TWtfConfigObjectType> jsonValidator)
        {
            m_JsonValidator = jsonValidator;
        }

        public TWtfConfigObjectType GetConfigurationFromJson(string configFilePath)
        {
            // A missing path returns null instead of throwing, but malformed JSON still throws
            // from Newtonsoft.Json.
            if (!File.Exists(configFilePath))
            {
                return null;
            }

            using var jsonStream = File.OpenText(configFilePath);
            var configurationObject = JsonConvert.DeserializeObject<TWtfConfigObjectType>(jsonStream.ReadToEnd());

            // JSON whose content is the literal null deserializes to null, which the validator
            // rejects.
            return m_JsonValidator.IsValidJson(configurationObject) ? configurationObject : null;
        }

    }

}
