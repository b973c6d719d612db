/*
 * Builds the signal analyzer configuration for a wizard channel. It loads signal groups from a
 * JSON file named in the channel's screen data, pairs each signal analyzer field with its group
 * number field, and marks the groups and signals that the current field values select. Field trees
 * are walked recursively through STRUCT fields twice: once to collect the signal and group pairs,
 * and once to gather the remaining editable fields as extras. The group number fields from the
 * first walk are excluded in the second.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HostCommandUiTypes.Api.Layouts.SignalsFieldLayout;
using HostCommandUiTypes.Api.EvdarenWizard.Channels;
using Newtonsoft.Json.Linq;
using Prinerel.Plugin.Net.Tlv.Data.Channels.ChannelConfigurations;
using Prinerel.Plugin.Net.Tlv.EvdarenWizard.Channels.HostCommand;
using Prinerel.EvdarenHostCommands.Data.Field;
using Prinerel.EvdarenHostCommands.Data.Layouts.DropdownFieldLayout;
using Prinerel.EvdarenHostCommands.Data.Layouts.SignalsFieldLayout;
using Prinerel.EvdarenHostCommands.Data.Layouts.StructFieldLayout;
using Prinerel.EvdarenHostCommands.Data.SignalAnalyzer;

namespace Prinerel.Plugin.Net.Tlv.EvdarenWizard.DataProvider
{
    public class SignalAnalyzerConfigurationDataProvider
    {
        /// <summary>
        /// Group number that SetSignalGroups skips, so no group gets selected for a field holding
        /// it.
        /// </summary>
        private const uint DefaultGroup = 255u;

        private readonly ISignalAnalyzerFileProvider _signalAnalyzerFileProvider;

        public SignalAnalyzerConfigurationDataProvider()
        {
            // Group files are looked up relative to the running assembly's folder; if that folder
            // can't be found, an empty path is passed.
            _signalAnalyzerFileProvider =
                SignalAnalyzerFileProvider.CreateNew(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ??
                                                     string.Empty);
        }

        /// <summary>
        /// Returns null when the channel names no file, when neither the hardware nor the RF name
        /// yields groups, or when fields is null; otherwise the groups carry Selected and Checked
        /// flags taken from the field values.
        /// </summary>
        public SignalAnalyzerConfigurationData GetAnalyzerConfigurationData(IEvdarenChannel evdarenChannel, string hwName,
            string rfName, IEnumerable<CmdField> fields)
        {
            if (!evdarenChannel.ScreenData.TryGetValue("file", out var fileName)  || fileName == null)
            {
                return null;
            }
            // The screen data holds the bare name; the name with the extension is also what
            // FileName reports.
            fileName += ".json";

            var signalsGroups = _signalAnalyzerFileProvider.GetSignalsGroups(fileName, hwName).ToList();
            // The RF name is tried only when the hardware name yields no groups.
            if (!signalsGroups.Any())
            {
                signalsGroups = _signalAnalyzerFileProvider.GetSignalsGroups(fileName, rfName).ToList();
            }

            if (!signalsGroups.Any())
            {
                return null;
            }

            var cmdFields = fields != null ? fields.ToList() : null;
            var signalFields = GetSignalFields(cmdFields);      

            var fieldsList = signalFields != null ? signalFields.ToList() : null;
            if (fieldsList != null)
            {
                SetSignalGroups(fieldsList, signalsGroups);
            }
            var selectedSignalFields = fieldsList != null ? fieldsList.Select(f => f.Item2) : null;

            if (selectedSignalFields == null) return null;
            // MaxGroups counts the signal and group field pairs found, including those in nested
            // structs.
            var signalData = new SignalAnalyzerConfigurationData
            {
                SignalsGroups = signalsGroups,
                FileName = fileName,
                MaxGroups = fieldsList.Count,
                ExtraFields = GetExtraFields(cmdFields, selectedSignalFields.ToList())
            };

            return signalData;
        }

        private void SetSignalGroups(IEnumerable<Tuple<CmdField, CmdField>> signalFields,
            IEnumerable<SignalsGroup> signalsGroups)
        {
            var signalsList = signalsGroups.ToList();

            foreach (var field in signalFields)
            {
                // Item2 is the group number field; without a dropdown layout or a value, grpNum is
                // null and the pair is skipped.
                var groupsNumField = field.Item2.LayoutInstance as DropdownFieldLayout;
                var grpNum = groupsNumField?.GetValue();
                if ((grpNum == null) || (grpNum == DefaultGroup))
                {
                    continue;
                }
                // The first group whose Number matches is taken; groups without a Number never
                // match.
                var group =
                    signalsList.FirstOrDefault(
                        g => g.Number?.ToObject<int>() == grpNum);

                if (group == null)
                {
                    continue;
                }
               
               
                // The group is marked selected even when the paired signal field lacks a
                // SignalsFieldLayout, and its signals then keep their Checked state.
                group.Selected = true;

                if (!(field.Item1.LayoutInstance is SignalsFieldLayout signalLayout))
                {
                    continue;
                }

                var val = signalLayout.GetValue();
                SetSignalVal(val, ref group);
            }
        }

        private void SetSignalVal(uint val,ref SignalsGroup sigGroup)
        {
            // Each signal's Value is tested as a bit mask against val. With val 5, a value of 4
            // gives 4 & 5 = 4 and is checked, while a value of 2 gives 0 and is unchecked. A
            // missing Value counts as 0, so it is never checked.
            foreach (var signal in sigGroup.SignalsInternal)
            {
                signal.Checked = (((signal.Value?.ToObject<uint>() ?? 0) & val) != 0);
            }
        }


        /// <summary>
        /// Returns (signal analyzer field, group number field) pairs found depth first through
        /// STRUCT fields; it returns null only for null input.
        /// </summary>
        private IEnumerable<Tuple<CmdField, CmdField>> GetSignalFields(IEnumerable<CmdField> fields)
        {
            if (fields == null)
            {
                return null;
            }

            var signalFields = new List<Tuple<CmdField, CmdField>>();
            var fieldsList = fields.ToList();

            foreach (var f in fieldsList)
            {
                switch (f.Type)
                {
                    case "SIGNAL_ANALYZER":
                        
                        if (!(f.LayoutInstance is ISignalsFieldLayout cmdFieldLayoutInstance))
                        {
                            continue;
                        }

                        // The group field is matched by name within the same list, so it must sit
                        // at the same struct level. A signal field whose group field isn't found
                        // is left out.
                        var groupField =
                            fieldsList.FirstOrDefault(field => field.Name == cmdFieldLayoutInstance.GroupFieldName);
                        if (groupField == null)
                        {
                            continue;
                        }

                        signalFields.Add(new Tuple<CmdField, CmdField>(f, groupField));

                        continue;
                    case "STRUCT":
                        if (!(f.LayoutInstance is StructFieldLayout structFieldLayoutInstance))
                        {
                            continue;
                        }

                        // A struct whose FieldsInternal is null yields null and adds nothing.
                        var sfields = GetSignalFields(structFieldLayoutInstance.FieldsInternal);
                        if (sfields == null)
                        {
                            continue;
                        }

                        signalFields.AddRange(sfields);
                        continue;
                    default:
                        continue;
                }
            }

            return signalFields;
        }

        /// <summary>
        /// Signal analyzer fields and struct fields themselves are never returned as extras; only
        /// the fields inside structs are considered.
        /// </summary>
        private IEnumerable<CmdField> GetExtraFields(IEnumerable<CmdField> fields, List<CmdField> grpFields)
        {
            if (fields == null) return null;
            var extraFields = new List<CmdField>();
            var fieldsList = fields.ToList();

            foreach (var f in fieldsList)
            {
                switch (f.Type)
                {
                    case "SIGNAL_ANALYZER":
                        continue;
                    case "STRUCT":
                        if (!(f.LayoutInstance is StructFieldLayout structFieldLayoutInstance))
                        {
                            continue;
                        }

                        var sfields = GetExtraFields(structFieldLayoutInstance.FieldsInternal, grpFields);
                        extraFields.AddRange(sfields ?? new List<CmdField>(0));
                        continue;
                    default:
                        // Read-only fields, fields marked "EvdarenWizard_ignore" with "true", and
                        // group number fields are not offered as extras.
                        if (f.Readonly == true)
                        {
                            continue;
                        }

                        if (f.Metadata != null && f.Metadata.TryGetValue("EvdarenWizard_ignore", out string value))
                        {
                            if (value == "true")
                            {
                                continue;
                            }
                        }

                        // grpFields holds the group number fields that GetSignalFields paired with
                        // signal fields.
                        if ((grpFields?.Contains(f) == true))
                        {
                            continue;
                        }

                        extraFields.Add(f);
                        continue;
                }
            }

            return extraFields;
        }
    }
}
