/*
 * Builds a ChannelConfiguration for a wizard channel by loading a hardware host command and an RF
 * host command, then matching the channel against a list of command strings. Each command string
 * is written into a host command's data, and the resulting layout is checked. Its first dropdown
 * field must come from the channel's TypeEnum source and show one of the channel's CommandTypes;
 * the first nested struct field then supplies the channel's fields. Analyzer screens pass those
 * fields to SignalAnalyzerConfigurationDataProvider. Other screens get the fields plus the
 * matching command, or fields rebuilt from the channel's first command type when no command
 * matches. Matching works by setting values on the host command data, so the layout that is read
 * reflects the last value set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Types.Extensions;
using Prinerel.Plugin.Net.Tlv.Data.Channels.ChannelConfigurations;
using Prinerel.Plugin.Net.Tlv.EvdarenWizard.Channels.HostCommand;
using Prinerel.EvdarenHostCommands.Data.Command;
using Prinerel.EvdarenHostCommands.Data.Field;
using Prinerel.EvdarenHostCommands.Data.Layouts.DropdownFieldLayout;
using Prinerel.EvdarenHostCommands.Data.Layouts.StructFieldLayout;

namespace Prinerel.Plugin.Net.Tlv.EvdarenWizard.DataProvider
{
    internal class ChannelConfigurationProvider
    {
        /// <summary>
        /// Resolves host command definitions by name; both matching passes write values into the
        /// data of the commands it returns.
        /// </summary>
        private readonly IHostCommandUiDataProvider _hostCommandUiDataProvider;
        private readonly SignalAnalyzerConfigurationDataProvider _signalAnalyzerConfigurationDataProvider;
        public ChannelConfigurationProvider()
        {
            // Definitions are looked up relative to the directory of the executing assembly,
            // falling back to an empty path when Location has no directory.
            _hostCommandUiDataProvider = HostCommandUiDataProvider.CreateNew(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, "Wifi");
            _signalAnalyzerConfigurationDataProvider = new SignalAnalyzerConfigurationDataProvider();
        }

        public ChannelConfiguration? GetChannelConfiguration(HostCommandUiTypes.Api.EvdarenWizard.Channels.IEvdarenChannel channel, string hwName, string rfName, IEnumerable<string>? commands)
        {
            // Either lookup may return null; every later step tolerates a null command by skipping
            // that side.
            HostCommand? hwHostCommand = _hostCommandUiDataProvider.GetHostCommand(hwName, 1u, 246u);
            HostCommand? rfHostCommand = _hostCommandUiDataProvider.GetHostCommand(rfName, 1u, 246u);

            // Type falls back to "default" for a null or empty ScreenType, but the raw ScreenType
            // is passed on, so a null or empty value still reaches the default arm of the switch.
            ChannelConfiguration channelConfiguration = new()
            {
                Name = channel.Name,
                Type = string.IsNullOrEmpty(channel.ScreenType) ? "default" : channel.ScreenType,
                Data = GetChannelConfigurationData(channel.ScreenType, channel, hwHostCommand, rfHostCommand, commands, hwName, rfName)
        };
            return channelConfiguration;
        }

        private IChannelConfigurationData? GetChannelConfigurationData(string type, HostCommandUiTypes.Api.EvdarenWizard.Channels.IEvdarenChannel channel, HostCommand? hwHostCommand, HostCommand? rfHostCommand, IEnumerable<string>? commands, string hwName, string rfName)
        {
            // The sequence is materialised once, so GetCmdFields and the matching overload each
            // enumerate the same list rather than re-running a lazy source.
            List<string>? commandList = commands?.ToList() ?? null;
            // This runs before the switch for every screen type, so the host command data has
            // already been set by this pass when the default branch repeats the matching.
            IEnumerable<CmdField>? cmdFields = GetCmdFields(channel, hwHostCommand, rfHostCommand, commandList);

            // Only the exact string "analyzer" selects the analyzer provider; any other value,
            // including null, uses the default data.
            return type switch
            {
                "analyzer" => _signalAnalyzerConfigurationDataProvider.GetAnalyzerConfigurationData(channel, hwName, rfName, cmdFields),
                _ => GetDefaultChannelConfigurationData(channel, hwHostCommand, rfHostCommand, commandList) ?? GetDefaultChannelConfigurationData(channel, hwHostCommand, rfHostCommand),
            };
        }

        #region GetCmdFields

        /// <summary>
        /// Returns the inner struct fields of the first command that matches the channel, or null
        /// when the list is null, empty or has no match.
        /// </summary>
        private IEnumerable<CmdField>? GetCmdFields(HostCommandUiTypes.Api.EvdarenWizard.Channels.IEvdarenChannel channel, HostCommand? hwHostCommand, HostCommand? rfHostCommand, IEnumerable<string>? commands)
        {
            if (commands == null)
            {
                return null;
            }

            foreach (var command in commands)
            {
                try
                {
                    // When the hardware command has data, every path in this block either returns
                    // or continues, so the RF command is tried only when the hardware command has
                    // no data.
                    if (hwHostCommand?.DataInternal != null)
                    {
                        // Parsing the command string into the data rebuilds its layout, which is
                        // then read as a struct whose fields hold a selector dropdown and a nested
                        // struct.
                        hwHostCommand.DataInternal.SetValue(command);
                        var commandLayout = (StructFieldLayout?)hwHostCommand.DataInternal.LayoutInstance;
                        var dropdownLayout = (DropdownFieldLayout?)commandLayout?
                            .FieldsInternal
                            .FirstOrDefault(f => f.LayoutInstance is DropdownFieldLayout)?.LayoutInstance;
                        // A missing dropdown gives null here, which skips the command whenever
                        // TypeEnum is set.
                        if (dropdownLayout?.SourceName != channel.TypeEnum)
                        {
                            continue;
                        }

                        // The channel must list the dropdown's current text among its
                        // CommandTypes; a channel with no CommandTypes never matches any command.
                        if (channel.CommandTypes == null || !channel.CommandTypes.Contains(dropdownLayout.GetStringValue()))
                        {
                            continue;
                        }
                        // Only the first struct-typed field is taken as the container of the
                        // channel's editable fields.
                        var fieldsLayout = (StructFieldLayout?)commandLayout?
                            .FieldsInternal
                            .FirstOrDefault(f => f.LayoutInstance is StructFieldLayout)?.LayoutInstance;
                        if (fieldsLayout == null)
                        {
                            continue;
                        }
                        // These fields are read from the layout produced by the SetValue call for
                        // this command.
                        return fieldsLayout.FieldsInternal;
                    }

                    // The RF side applies the same three checks, but tests the dropdown for null
                    // explicitly before comparing its source.
                    if (rfHostCommand?.DataInternal != null)
                    {
                        rfHostCommand.DataInternal.SetValue(command);
                        var commandLayout = (StructFieldLayout?)rfHostCommand.DataInternal.LayoutInstance;
                        var dropdownLayout = (DropdownFieldLayout?)commandLayout?
                            .FieldsInternal
                            .FirstOrDefault(f => f.LayoutInstance is DropdownFieldLayout)?.LayoutInstance;
                        if (dropdownLayout == null)
                        {
                            continue;
                        }
                        if (dropdownLayout.SourceName != channel.TypeEnum)
                        {
                            continue;
                        }

                        if (channel.CommandTypes == null || !channel.CommandTypes.Contains(dropdownLayout.GetStringValue()))
                        {
                            continue;
                        }
                        var fieldsLayout = (StructFieldLayout?)commandLayout?
                            .FieldsInternal
                            .FirstOrDefault(f => f.LayoutInstance is StructFieldLayout)?.LayoutInstance;
                        if (fieldsLayout == null)
                        {
                            continue;
                        }
                        return fieldsLayout.FieldsInternal;
                    }
                }
                catch
                {
                    // A command that fails to parse is skipped, and the remaining commands are
                    // still tried.
                    continue;
                }
            }

            // Reached when the list is empty or every command was skipped or threw.
            return null;
        }
        #endregion

        #region  GetDefaultChannelConfigurationData
        /// <summary>
        /// Performs the same matching as GetCmdFields, but also keeps the command string that
        /// matched so the caller knows which command produced the fields.
        /// </summary>
        private DefaultChannelConfigurationData? GetDefaultChannelConfigurationData(HostCommandUiTypes.Api.EvdarenWizard.Channels.IEvdarenChannel channel, HostCommand? hwHostCommand, HostCommand? rfHostCommand, IEnumerable<string>? commands)
        {
            if (commands == null)
            {
                return null;
            }

            foreach (var command in commands)
            {
                try
                {
                    if (hwHostCommand?.DataInternal != null)
                    {
                        hwHostCommand.DataInternal.SetValue(command);
                        var commandLayout = (StructFieldLayout?)hwHostCommand.DataInternal.LayoutInstance;
                        var dropdownLayout = (DropdownFieldLayout?)commandLayout?
                            .FieldsInternal
                            .FirstOrDefault(f => f.LayoutInstance is DropdownFieldLayout)?.LayoutInstance;
                        if (dropdownLayout?.SourceName != channel.TypeEnum)
                        {
                            continue;
                        }

                        if (channel.CommandTypes == null || !channel.CommandTypes.Contains(dropdownLayout.GetStringValue()))
                        {
                            continue;
                        }
                        var fieldsLayout = (StructFieldLayout?)commandLayout?
                            .FieldsInternal
                            .FirstOrDefault(f => f.LayoutInstance is StructFieldLayout)?.LayoutInstance;
                        if (fieldsLayout == null)
                        {
                            continue;
                        }
                        // Command records the raw string that was set, pairing it with the fields
                        // read from the resulting layout.
                        return new DefaultChannelConfigurationData
                        {
                            Fields = fieldsLayout.FieldsInternal,
                            Command = command
                        };
                    }

                    // As in GetCmdFields, this block is reached only when the hardware command has
                    // no data.
                    if (rfHostCommand?.DataInternal != null)
                    {
                        rfHostCommand.DataInternal.SetValue(command);
                        var commandLayout = (StructFieldLayout?)rfHostCommand.DataInternal.LayoutInstance;
                        var dropdownLayout = (DropdownFieldLayout?)commandLayout?
                            .FieldsInternal
                            .FirstOrDefault(f => f.LayoutInstance is DropdownFieldLayout)?.LayoutInstance;
                        if (dropdownLayout == null)
                        {
                            continue;
                        }
                        if (dropdownLayout.SourceName != channel.TypeEnum)
                        {
                            continue;
                        }

                        if (channel.CommandTypes == null || !channel.CommandTypes.Contains(dropdownLayout.GetStringValue()))
                        {
                            continue;
                        }
                        var fieldsLayout = (StructFieldLayout?)commandLayout?
                            .FieldsInternal
                            .FirstOrDefault(f => f.LayoutInstance is StructFieldLayout)?.LayoutInstance;
                        if (fieldsLayout == null)
                        {
                            continue;
                        }
                        return new DefaultChannelConfigurationData
                        {
                            Fields = fieldsLayout.FieldsInternal,
                            Command = command
                        };
                    }
                }
                catch
                {
                    // Any exception while parsing or inspecting a command skips it, and the loop
                    // moves on to the next command.
                    continue;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds fields without a command list by writing the dropdown value for the channel's
        /// first CommandTypes entry into the data; the result has no Command set.
        /// </summary>
        private DefaultChannelConfigurationData? GetDefaultChannelConfigurationData(HostCommandUiTypes.Api.EvdarenWizard.Channels.IEvdarenChannel channel, HostCommand? hwHostCommand, HostCommand? rfHostCommand)
        {
            if (hwHostCommand?.DataInternal != null)
            {
                var commandLayout = (StructFieldLayout?)hwHostCommand.DataInternal.LayoutInstance;
                var dropdownLayout = (DropdownFieldLayout?)commandLayout?
                    .FieldsInternal
                    .FirstOrDefault(f => f.LayoutInstance is DropdownFieldLayout)?.LayoutInstance;
                // Looks up the dropdown item whose Text equals the first command type and converts
                // its Value to uint; with no CommandTypes the lookup compares against null.
                var channelValueHex = dropdownLayout?.DataInternal
                    .FirstOrDefault(i => i.Text == channel.CommandTypes?.FirstOrDefault())?.Value?.ToObject<uint>();
                // If no hardware item matches, control falls through to the RF command instead of
                // returning.
                if (channelValueHex != null)
                {
                    // The hardware command receives the value through the little-endian string
                    // helper, and its layout is read again after SetValue so the container
                    // reflects the new selection.
                    hwHostCommand.DataInternal?.SetValue(CmdFieldEditingUtils.UIntToLittleEndianString((uint)channelValueHex));
                    var updatedCommandLayout = (StructFieldLayout?)hwHostCommand.DataInternal?.LayoutInstance;
                    var container = (StructFieldLayout?)updatedCommandLayout?.FieldsInternal
                        .FirstOrDefault(f => f.LayoutInstance is StructFieldLayout)?.LayoutInstance;
                    return new DefaultChannelConfigurationData
                    {
                        Fields = container?.FieldsInternal
                    };
                }
            }

            if (rfHostCommand?.DataInternal != null)
            {
                var commandLayout = (StructFieldLayout?)rfHostCommand.DataInternal.LayoutInstance;
                var dropdownLayout = (DropdownFieldLayout?)commandLayout?
                    .FieldsInternal
                    .FirstOrDefault(f => f.LayoutInstance is DropdownFieldLayout)?.LayoutInstance;
                var channelValueHex = dropdownLayout?.DataInternal
                    .FirstOrDefault(i => i.Text == channel.CommandTypes?.FirstOrDefault())?.Value?.ToObject<uint>();
                // Unlike the hardware side, an unmatched RF lookup ends the search with null.
                if (channelValueHex == null)
                {
                    return null;
                }

                // The RF value is written as eight uppercase hex digits, most significant first;
                // for example, a value of 26 becomes "0000001A".
                rfHostCommand.DataInternal?.SetValue(string.Format("{0:X8}", channelValueHex));
                var container = (StructFieldLayout?)commandLayout?.FieldsInternal
                    .FirstOrDefault(f => f.LayoutInstance is StructFieldLayout)?.LayoutInstance;
                return new DefaultChannelConfigurationData
                {
                    Fields = container?.FieldsInternal
                };
            }

            // Reached when neither host command has data.
            return null;
        }

        #endregion
    }
}
