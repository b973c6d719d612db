/*
 * Answers the channel wizard's queries from two sources: channel groups deserialized from the
 * workspace JSON, and Wifi host command definitions. Channel listing filters each group's channels
 * by their hidden flag and hardware dependencies. Selection works in the other direction: the
 * group-1 command 246 definition is loaded for the hardware name and for the RF name. Each "F6"
 * command's data is written into that definition, and the decoded field layout is walked to find
 * which channel group's dropdown chose which channels. Configuration requests are passed to a
 * ChannelConfigurationProvider together with the hardware name, RF name and F6 data.
 */
#nullable disable
namespace Prinerel.Plugin.Net.Tlv.EvdarenWizard.DataProvider
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Newtonsoft.Json;
    using Tlv.Data.Channels;
    using Tlv.Data.Channels.ChannelConfigurations;
    using Tlv.Data.EvdarenDb.Commands;
    using Tlv.EvdarenWizard.Channels.HostCommand;
    using Prinerel.EvdarenHostCommands.Data.Field;
    using Prinerel.EvdarenHostCommands.Data.Layouts.StructFieldLayout;
    using Prinerel.EvdarenHostCommands.Data.Layouts.DropdownFieldLayout;
    using Prinerel.EvdarenHostCommands.Data.EvdarenWizard.Channels;

    /// <summary>
    /// Builds wizard data from a workspace's EvdarenWizardChannels.json plus the "Wifi" host command
    /// definitions that sit beside the executing assembly rather than in the workspace.
    /// </summary>
    internal class EvdarenWizardDataProvider
    {
        /// <summary>
        /// Keyed by group name. GetChannelConfiguration and GetSelectedChannelValues also index it
        /// by name, and the latter uses EvdarenChannelGroup.Name, so the JSON keys must match each
        /// group's Name.
        /// </summary>
        private readonly IDictionary<string, EvdarenChannelGroup> _evdarenChannelsGroups;
        private readonly IHostCommandUiDataProvider _hostCommandUiDataProvider;
        private readonly ChannelConfigurationProvider _channelConfigurationProvider;

        public EvdarenWizardDataProvider(string workspaceDir)
        {
            // Uses the one-argument overload, so the user folder replaces the default one as a
            // whole whenever HostCommandsUser exists.
            var hostCommandsPath = Channels.HostCommand.PathDefs.GetHostCommandsDir(workspaceDir);
            var channelsDataPath = Path.Combine(hostCommandsPath, PathDefs.EvdarenWizardDir, PathDefs.EvdarenWizardChannelsFile);

            // Checked up front, so a missing channels file surfaces as FileNotFoundException
            // before either helper provider is built.
            if (!File.Exists(channelsDataPath))
            {
                throw new FileNotFoundException();
            }

            using var reader = new StreamReader(channelsDataPath);
            var json = reader.ReadToEnd();

            _evdarenChannelsGroups = JsonConvert.DeserializeObject<IDictionary<string, EvdarenChannelGroup>>(json);
            _hostCommandUiDataProvider = HostCommandUiDataProvider.CreateNew(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, "Wifi");
            _channelConfigurationProvider = new ChannelConfigurationProvider();
        }

        public ChannelConfiguration GetChannelConfiguration(ChannelConfigurationRequestData data)
        {
            // Without ChannelInfo there is no group or channel name to look up, so no
            // configuration is produced.
            if (data.ChannelInfo == null)
            {
                return null;
            }

            // The group name must be a key of the dictionary. A null channel entry yields null
            // instead of a configuration.
            var channel = _evdarenChannelsGroups[data.ChannelInfo.GroupName].Channels[data.ChannelInfo.Name];
            return channel == null
                ? null
                : _channelConfigurationProvider.GetChannelConfiguration(channel, data.HwName, data.RfName, data.F6Commands);
        }

        public IEnumerable<GroupInfo> GetGroupInfos() =>
            _evdarenChannelsGroups.Values.Select(cg => new GroupInfo { Name = cg.Name, MaxChannels = cg.MaxChannels });

        public PresetChannelData GetPresetChannelData(string presetName, string hwName, string rfName, IEnumerable<Command> commands)
        {
            // Materialized once, so the selection walk and the F6 filter enumerate the same
            // commands. A null input gives no channels and an empty F6Commands.
            var commandsList = commands?.ToList();

            var presetChannel = new PresetChannelData
            {
                PresetName = presetName,
                ChannelInfos = GetSelectedChannels(hwName, rfName, commandsList),
                F6Commands = commandsList?.Where(c => c.GroupId == "1" && c.Id == "F6")?.Select(c => c.Data) ?? Enumerable.Empty<string>(),
                HwName = hwName,
                RfName = rfName
            };

            return presetChannel;
        }

        public IEnumerable<ChannelInfo> GetSelectedChannels(string hwName, string rfName, IEnumerable<Command> commands)
        {
            if (commands == null)
            {
                return Enumerable.Empty<ChannelInfo>();
            }

            // 246 is the decimal form of the hex id "F6" that is filtered for below. Both the
            // hardware and the RF definitions are tried and their results concatenated; a name
            // without such a command contributes nothing.
            var hwCommand = _hostCommandUiDataProvider.GetHostCommand(hwName, 1u, 246u);
            var rfCommand = _hostCommandUiDataProvider.GetHostCommand(rfName, 1u, 246u);
            var allChannels = new List<ChannelInfo>();
            var commandsList = commands.ToList();

            if (hwCommand != null)
            {
                allChannels.AddRange(GetSelectedChannels(hwCommand, commandsList));
            }

            if (rfCommand != null)
            {
                allChannels.AddRange(GetSelectedChannels(rfCommand, commandsList));
            }

            return allChannels;
        }

        public IEnumerable<ChannelInfo> GetChannelInfos(string hwName, string rfName)
        {
            var channelInfos = new List<ChannelInfo>();

            foreach (var evdarenChannelsGroup in _evdarenChannelsGroups.Values)
            {
                // A visible channel is listed when it has no hardware dependencies, or its
                // dependencies name hwName, or they name rfName. For example, HwDeps ["A"] with
                // hwName "B" and rfName "A" is still listed.
                channelInfos.AddRange(evdarenChannelsGroup.Channels.Values
                    .Where(c => !c.IsHidden && (!(c.HwDeps.Any() && !c.HwDeps.Contains(hwName)) || c.HwDeps.Contains(rfName)))
                    .Select(c => new ChannelInfo
                    {
                        Name = c.Name,
                        Value = c.Value,
                        GroupName = evdarenChannelsGroup.Name
                    }));
            }

            return channelInfos;
        }

        /// <summary>
        /// Reuses the single HostCommand instance. Each F6 command's data overwrites DataInternal
        /// before its layout is read, so channels from every such command accumulate in order.
        /// </summary>
        private IEnumerable<ChannelInfo> GetSelectedChannels(Prinerel.EvdarenHostCommands.Data.Command.HostCommand command, IEnumerable<Command> commands)
        {
            var selectedChannels = new List<ChannelInfo>();

            if (command.DataInternal == null)
            {
                return Enumerable.Empty<ChannelInfo>();
            }

            foreach (var commandToSet in commands.Where(c => c.GroupId == "1" && c.Id == "F6"))
            {
                try
                {
                    command.DataInternal.SetValue(commandToSet.Data);
                    var fieldLayout = (StructFieldLayout)command.DataInternal.LayoutInstance;
                    AddSelectedChannels(fieldLayout, selectedChannels);
                }
                catch
                {
                    // A failure to set the data or to cast the layout discards channels already
                    // gathered from earlier commands and returns an empty result.
                    return Enumerable.Empty<ChannelInfo>();
                }
            }

            return selectedChannels;
        }

        /// <summary>
        /// Only the struct's first dropdown field decides the channel group. A group matches when
        /// its MultiSourceEnumName equals the dropdown's source and its MultiSourceName equals the
        /// dropdown's current text. The first nested struct field then holds that group's channel
        /// dropdowns.
        /// </summary>
        private void AddSelectedChannels(StructFieldLayout structLayout, List<ChannelInfo> selectedChannels)
        {
            var dropdownItself = structLayout?.FieldsInternal.FirstOrDefault(f => f.LayoutInstance is DropdownFieldLayout)?.LayoutInstance as DropdownFieldLayout;

            foreach (var evdarenChannelsGroup in _evdarenChannelsGroups.Values)
            {
                if (dropdownItself == null)
                {
                    continue;
                }

                if (dropdownItself.SourceName != evdarenChannelsGroup.MultiSourceEnumName)
                {
                    continue;
                }

                if (dropdownItself.GetStringValue() != evdarenChannelsGroup.MultiSourceName)
                {
                    continue;
                }

                if (!(structLayout.FieldsInternal.FirstOrDefault(f => f.LayoutInstance is StructFieldLayout)?.LayoutInstance is StructFieldLayout commandLayout))
                {
                    continue;
                }

                foreach (var selectedChannel in GetSelectedChannelValues(commandLayout, evdarenChannelsGroup))
                {
                    // Empty dropdown text means no channel is chosen in that slot.
                    if (string.IsNullOrEmpty(selectedChannel.Item1))
                    {
                        continue;
                    }

                    selectedChannels.Add(new ChannelInfo
                    {
                        Name = selectedChannel.Item1,
                        Value = selectedChannel.Item2,
                        GroupName = evdarenChannelsGroup.Name
                    });
                }
            }
        }

        /// <summary>
        /// Recurses through nested structs depth first, collecting the name and numeric value of
        /// every dropdown whose source is the group's SourceName.
        /// </summary>
        private IEnumerable<Tuple<string, uint>> GetSelectedChannelValues(StructFieldLayout commandLayout, EvdarenChannelGroup evdarenChannelGroup)
        {
            var selectedChannels = new List<Tuple<string, uint>>();
            foreach (var field in commandLayout.FieldsInternal)
            {
                switch (field.LayoutInstance)
                {
                    case StructFieldLayout structFieldLayout:
                        {
                            selectedChannels.AddRange(GetSelectedChannelValues(structFieldLayout, evdarenChannelGroup));
                            break;
                        }
                    case DropdownFieldLayout dropDownLayout when dropDownLayout.SourceName == evdarenChannelGroup.SourceName:
                        {
                            var selectedChannel = dropDownLayout.GetStringValue();
                            if (_evdarenChannelsGroups[evdarenChannelGroup.Name].ChannelsImp[selectedChannel].IsHidden)
                            {
                                // This continue moves to the next field of the foreach, which
                                // leaves hidden channels out of the selection.
                                continue;
                            }
                            selectedChannels.Add(new Tuple<string, uint>(selectedChannel, dropDownLayout.GetValue()));
                            break;
                        }
                }
            }
            return selectedChannels;
        }
    }
}
