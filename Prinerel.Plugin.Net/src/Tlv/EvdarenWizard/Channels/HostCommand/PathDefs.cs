/*
 * Holds the file and folder names of the host command workspace layout, and picks between a user
 * folder and the default folder, preferring the user folder whenever it exists.
 */
namespace Prinerel.Plugin.Net.Tlv.EvdarenWizard.Channels.HostCommand
{
    using System.IO;

    public static class PathDefs
    {
        public const string HostCommandsDir = "HostCommands";
        public const string HostCommandsUserDir = "HostCommandsUser";
        public const string HostCommandsList = "HostCommandsHwList.json";
        public const string HciCommandsFile = "HciCommands.json";
        public const string SignalsDirectoryName = "Signals";
        public const string MetadataFile = "host_commands.metadata.txt";
        public const string EvdarenWizardDir = "EvdarenWizard";
        public const string EvdarenWizardChannelsFile = "EvdarenWizardChannels.json";

        public static string GetHostCommandsDir(string workspace)
        {
            var userMetadataPath = Path.Combine(workspace, HostCommandsUserDir);
            return Directory.Exists(userMetadataPath) 
                ? userMetadataPath 
                : Path.Combine(workspace, HostCommandsDir);
        }

        /// <summary>
        /// The user folder is checked for this core specifically. With workspace W and core "Wifi",
        /// W/HostCommandsUser/Wifi is used if it exists; otherwise W/HostCommands/Wifi is used,
        /// even when W/HostCommandsUser exists for other cores.
        /// </summary>
        public static string GetHostCommandsDir(string workspace, string core)
        {
            var userMetadataPath = Path.Combine(workspace, HostCommandsUserDir, core);
            return Directory.Exists(userMetadataPath)
                ? userMetadataPath
                : Path.Combine(workspace, HostCommandsDir, core);
        }
    }
}
