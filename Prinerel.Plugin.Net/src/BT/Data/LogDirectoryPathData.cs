/*
 * JSON payload with a single output directory path, which stays null until it is set.
 */
using Newtonsoft.Json;

namespace Prinerel.Plugin.Net.BT.Data
{
    internal class LogDirectoryPathData
    {
        [JsonProperty]
        internal string OutputPath { get; set; } = null;
    }
}
