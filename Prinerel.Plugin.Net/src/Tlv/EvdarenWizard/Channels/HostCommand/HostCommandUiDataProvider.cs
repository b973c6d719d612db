/*
 * Reads host command definitions from JSON: a list file maps each hardware name to a group file in
 * the same directory, and each group file holds the groups and their commands. The constructor
 * loads only the list. Every later query goes through GetGroups, which opens and parses that
 * hardware's file again, so each ID or command lookup costs one file read and sees the file's
 * current contents. Group and command IDs are converted to uint for comparison, and entries whose
 * ID is null are skipped.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Prinerel.EvdarenHostCommands.Data.Command;

namespace Prinerel.Plugin.Net.Tlv.EvdarenWizard.Channels.HostCommand
{
    internal class HostCommandUiDataProvider : IHostCommandUiDataProvider
    {
        /// <summary>
        /// Maps each hardware name to a group file name taken relative to m_filesDirectory. It
        /// stays null if the list JSON deserializes to null, and the query methods then treat the
        /// provider as having no hardware.
        /// </summary>
        private Dictionary<string, string> m_hwNamesToFiles;
        private string m_filesDirectory;

        public static IHostCommandUiDataProvider CreateNew(string workspaceDir, string core = "") =>
            new HostCommandUiDataProvider(workspaceDir, core);

        private HostCommandUiDataProvider(string workspaceDir, string core)
        {
            // With the default empty core, Path.Combine drops the empty part, so this resolves the
            // same folder as the one-argument PathDefs overload.
            var hostCommandsPath = PathDefs.GetHostCommandsDir(workspaceDir, core);
            var filePath = Path.Combine(hostCommandsPath, PathDefs.HostCommandsList);

            // A missing list file makes StreamReader throw here, so creation fails rather than
            // producing an empty provider.
            using (var reader = new StreamReader(filePath))
            {
                var json = reader.ReadToEnd();
                var settings = new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Ignore };
                m_hwNamesToFiles = JsonConvert.DeserializeObject<Dictionary<string, string>>(json, settings);
                m_filesDirectory = Path.GetDirectoryName(filePath);
            }
        }

        public IEnumerable<string> GetHwNames() =>
            this.m_hwNamesToFiles?.Keys ?? Enumerable.Empty<string>();

        public IEnumerable<Group> GetGroups(string hwName)
        {
            if (this.m_hwNamesToFiles == null || !this.m_hwNamesToFiles.ContainsKey(hwName))
            {
                return Enumerable.Empty<Group>();
            }

            // The mapped value is appended to the list's directory as a relative name.
            var path = m_filesDirectory + "/" + m_hwNamesToFiles[hwName];
            using (var reader = new StreamReader(path))
            {
                var json = reader.ReadToEnd();
                var settings = new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Ignore };
                var groups = JsonConvert.DeserializeObject<IEnumerable<Group>>(json, settings);
                return groups ?? Enumerable.Empty<Group>();
            }
        }

        public IEnumerable<uint> GetGroupIds(string hwName)
        {
            var grpIds = new List<uint>();
            this.GetGroups(hwName).ToList().ForEach(grp => { if (grp.GroupId != null) grpIds.Add(grp.GroupId.ToObject<uint>()); });

            return grpIds;
        }

        public IEnumerable<uint> GetCommandIds(string hwName, uint grpId)
        {
            var cmdIds = new List<uint>();
            // Only the first group with a matching ID is used. An unknown hardware name or group
            // ID yields an empty list.
            var group = this.GetGroups(hwName).FirstOrDefault(grp => grp.GroupId != null && grp.GroupId.ToObject<uint>() == grpId);

            if (group == null)
            {
                return cmdIds;
            }
            group.Commands.ToList().ForEach(command => { if (command.CmdId != null) cmdIds.Add(command.CmdId.ToObject<uint>()); });

            return cmdIds;
        }

        public Prinerel.EvdarenHostCommands.Data.Command.HostCommand GetHostCommand(string hwName, uint grpId, uint cmdId)
        {
            var group = this.GetGroups(hwName).FirstOrDefault(grp => grp.GroupId != null && grp.GroupId.ToObject<uint>() == grpId);
            return group?.CommandsInternal.FirstOrDefault(cmd => cmd.CmdId != null && cmd.CmdId.ToObject<uint>() == cmdId);
        }
    }
}
