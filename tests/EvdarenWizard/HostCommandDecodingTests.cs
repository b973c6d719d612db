/*
 * Decodes host commands in process, without a host. A command layout given as relaxed JSON is
 * deserialized, filled from a hex string, and its nested fields are read back. The first test
 * traces how the bytes are split by field size and read little-endian. The second writes a
 * throwaway signals file under the test output folder and checks which signals the analyzer data
 * provider marks as checked from the mask.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Prinerel.EvdarenHostCommands.Data.Command;
using Prinerel.EvdarenHostCommands.Data.EvdarenWizard.Channels;
using Prinerel.EvdarenHostCommands.Data.Field;
using Prinerel.EvdarenHostCommands.Data.Layouts.DropdownFieldLayout;
using Prinerel.EvdarenHostCommands.Data.Layouts.SignalsFieldLayout;
using Prinerel.EvdarenHostCommands.Data.Layouts.StructFieldLayout;
using Prinerel.EvdarenHostCommands.Data.SignalAnalyzer;
using Prinerel.Plugin.Net.Tlv.EvdarenWizard.DataProvider;
using Xunit;

namespace WtfBox.Net.Tests.EvdarenWizard
{
    public class HostCommandDecodingTests
    {
        /// <summary>
        /// Field sizes of 2, then 4 inside a nested struct, then 2 make an eight-byte payload; the
        /// dropdown lists only the value 513 (0x0201).
        /// </summary>
        private const string Command = @"{cmdId: 246, data: {type: 'STRUCT', layout: {fields: [
            {name: 'type', type: 'DROPDOWN', size: 2, layout: {source: 'T', data: [{value: 513, text: 'TWO_ONE'}]}},
            {name: 'inner', type: 'STRUCT', layout: {fields: [{name: 'mask', type: 'SIGNAL_ANALYZER', size: 4, layout: {groupField: 'group'}}]}},
            {name: 'tail', type: 'UINT', size: 2}]}}}";

        [Fact]
        public void HexIsSplitIntoTheFieldsInLayoutOrderAndReadLittleEndian()
        {
            var command = JsonConvert.DeserializeObject<HostCommand>(Command);

            // Five bytes are given for eight. Type takes 01 02, which little-endian is 0x0201 and
            // so shows TWO_ONE. Mask takes 0A 0B 0C, padded with 00 to read 0x000C0B0A. Tail gets
            // nothing and reads 0000. Values come back as upper-case hex.
            command.DataInternal.SetValue("01020a0b0c");
            var fields = ((StructFieldLayout)command.DataInternal.LayoutInstance).FieldsInternal;
            var type = (DropdownFieldLayout)fields[0].LayoutInstance;
            var mask = ((StructFieldLayout)fields[1].LayoutInstance).FieldsInternal[0];
            Assert.Equal(("0102", 0x0201u, "TWO_ONE"), (fields[0].Value, type.GetValue(), type.GetStringValue()));
            Assert.Equal(("0A0B0C00", 0x000C0B0Au), (mask.Value, ((SignalsFieldLayout)mask.LayoutInstance).GetValue()));
            Assert.Equal("0000", fields[2].Value);

            // Refilling the whole payload with 0x0302 gives the dropdown a value it has no entry
            // for, and its text is then empty.
            command.DataInternal.SetValue(CmdFieldEditingUtils.UIntToLittleEndianString(0x0302));
            Assert.Equal((0x0302u, string.Empty), (type.GetValue(), type.GetStringValue()));
        }

        [Fact]
        public void ASignalWithoutAValueIsLeftUnchecked()
        {
            // Signals files of a hardware "novalue" beside the plug-in.
            var folder = Path.Combine(AppContext.BaseDirectory, "HostCommands", "Signals", "novalue");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "signals.json"), "[{number: 1, signals: [{name: 'a', value: 1}, {name: 'b'}]}]");
            var command = JsonConvert.DeserializeObject<HostCommand>(@"{cmdId: 246, data: {type: 'STRUCT', layout: {fields: [
                {name: 'group', type: 'DROPDOWN', size: 1, layout: {source: 'G', data: []}},
                {name: 'mask', type: 'SIGNAL_ANALYZER', size: 4, layout: {groupField: 'group'}}]}}}");
            // Group byte 01 selects group number 1, and the mask bytes 01 00 00 00 read as 1. So
            // signal a, whose value is 1, is checked, and b, which has no value, is not.
            command.DataInternal.SetValue("0101000000");

            var data = new SignalAnalyzerConfigurationDataProvider().GetAnalyzerConfigurationData(new EvdarenChannel { ScreenData = new Dictionary<string, string> { ["file"] = "signals" } },
                "novalue", "", ((StructFieldLayout)command.DataInternal.LayoutInstance).FieldsInternal);
            // The folder is removed before the asserts, so a failing assert does not leave it
            // behind for later runs.
            Directory.Delete(folder, true);

            Assert.Equal(new[] { true, false }, ((SignalsGroup)data.SignalsGroups.Single()).SignalsInternal.Select(signal => signal.Checked));
        }
    }
}
