using Newtonsoft.Json;

namespace Prinerel.API.Plugin.Net.Data.Dump
{
    /// <summary>
    /// One entry in a folder listing; IsFolder arrives as an int under "is_folder", not as a bool.
    /// </summary>
    internal class PathContent
    {
        /// <summary>
        /// The Name of the file or folder that was found in - Path.
        /// </summary>
        [JsonProperty]
        public string Name { get; set; }

        /// <summary>
        /// Indicator stating that the current Path Content is a folder and not a file.
        /// </summary>
        [JsonProperty("is_folder")]
        public int IsFolder { get; set; }
    }
}
