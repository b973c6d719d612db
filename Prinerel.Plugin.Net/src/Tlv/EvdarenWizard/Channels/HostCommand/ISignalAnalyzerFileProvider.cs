/*
 * Returns the SignalsGroup items for a given file name and directory name.
 */
using System.Collections.Generic;
using Prinerel.EvdarenHostCommands.Data.SignalAnalyzer;

namespace Prinerel.Plugin.Net.Tlv.EvdarenWizard.Channels.HostCommand
{
    internal interface ISignalAnalyzerFileProvider
    {
        IEnumerable<SignalsGroup> GetSignalsGroups(string fileName, string dirName);
    }
}
