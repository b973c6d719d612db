/*
 * Looks up a HostCommand by hardware name, group id and command id.
 */
using Prinerel.EvdarenHostCommands.Data.Command;

namespace Prinerel.Plugin.Net.Tlv.EvdarenWizard.Channels.HostCommand
{
    internal interface IHostCommandUiDataProvider
    {
        Prinerel.EvdarenHostCommands.Data.Command.HostCommand GetHostCommand(string hwName, uint grpId, uint cmdId);
    }
}
