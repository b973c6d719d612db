// Stand-in helper: where the stand-ins (of the Wi-Fi driver access layer, WMI and the outside
// services) find the device's data.
using System;
using System.IO;

namespace WiFi.Core.StandIn
{
    /// <summary>
    /// The device's data are files in one folder: $WTF_STANDIN_DIR, else "standin" beside the
    /// program (filled from stubs/data). The variable is read on every call.
    /// </summary>
    public static class StandInFiles
    {
        internal const string DirectoryVariable = "WTF_STANDIN_DIR";

        public static string GetPath(string fileName)
        {
            string directory = Environment.GetEnvironmentVariable(DirectoryVariable);
            return Path.Combine(
                string.IsNullOrEmpty(directory) ? Path.Combine(AppContext.BaseDirectory, "standin") : directory,
                fileName);
        }
    }
}
