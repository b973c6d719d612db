using Newtonsoft.Json;
using Prinerel.EvdarenHostCommands.Data.Command;
using Prinerel.EvdarenHostCommands.Data.Field;
using Prinerel.EvdarenHostCommands.Data.Layouts.DropdownFieldLayout;
using Prinerel.EvdarenHostCommands.Data.Layouts.SignalsFieldLayout;
using Prinerel.EvdarenHostCommands.Data.Layouts.StructFieldLayout;
using Xunit;

namespace WtfBox.Net.Tests.EvdarenWizard
{
    public class HostCommandDecodingTests
    {
        private const string Command = @"{cmdId: 246, data: {type: 'STRUCT', layout: {fields: [
            {name: 'type', type: 'DROPDOWN', size: 2, layout: {source: 'T', data: [{value: 513, text: 'TWO_ONE'}]}},
            {name: 'inner', type: 'STRUCT', layout: {fields: [{name: 'mask', type: 'SIGNAL_ANALYZER', size: 4, layout: {groupField: 'group'}}]}},
            {name: 'tail', type: 'UINT', size: 2}]}}}";

        [Fact]
        public void HexIsSplitIntoTheFieldsInLayoutOrderAndReadLittleEndian()
        {
            var command = JsonConvert.DeserializeObject<HostCommand>(Command);

            command.DataInternal.SetValue("01020a0b0c");
            var fields = ((StructFieldLayout)command.DataInternal.LayoutInstance).FieldsInternal;
            var type = (DropdownFieldLayout)fields[0].LayoutInstance;
            var mask = ((StructFieldLayout)fields[1].LayoutInstance).FieldsInternal[0];
            Assert.Equal(("0102", 0x0201u, "TWO_ONE"), (fields[0].Value, type.GetValue(), type.GetStringValue()));
            Assert.Equal(("0A0B0C00", 0x000C0B0Au), (mask.Value, ((SignalsFieldLayout)mask.LayoutInstance).GetValue()));
            Assert.Equal("0000", fields[2].Value);

            command.DataInternal.SetValue(CmdFieldEditingUtils.UIntToLittleEndianString(0x0302));
            Assert.Equal((0x0302u, string.Empty), (type.GetValue(), type.GetStringValue()));
        }
    }
}
