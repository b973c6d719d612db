using System.Collections.Generic;
using Newtonsoft.Json;

namespace Prinerel.API.Plugin.Net.Data.Dump
{
    /// <summary>
    /// Folder listing reply; only "path_content" has a snake case key, while Path and Machine use
    /// their property names.
    /// </summary>
    internal class PathData
    {
        /// <summary>
        /// The Response Uri.LocalPath value. 
        /// </summary>
        [JsonProperty]
        internal string Path { get; set; }

        /// <summary>
        /// The Response Content - List of Path Info. 
        /// </summary>
        [JsonProperty("path_content")]
        internal IEnumerable<PathContent> PathContent { get; set; }

        /// <summary>
        /// The machine informaton obtained through http attempt. 
        /// </summary>
        [JsonProperty]
        internal string Machine { get; set; }
    }
}
