/*
 * Loads signal group lists from JSON files under the Signals folder of the host commands
 * directory. The choice between the user copy and the default copy of that folder is made once,
 * when the provider is created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Prinerel.EvdarenHostCommands.Data.SignalAnalyzer;

namespace Prinerel.Plugin.Net.Tlv.EvdarenWizard.Channels.HostCommand
{
    internal class SignalAnalyzerFileProvider : ISignalAnalyzerFileProvider
    {
        private readonly string _signalDirPath;

        public static ISignalAnalyzerFileProvider CreateNew(string workspaceDir) =>
            new SignalAnalyzerFileProvider(workspaceDir);

        private SignalAnalyzerFileProvider(string workspaceDir)
        {
            _signalDirPath = PathDefs.GetHostCommandsDir(workspaceDir, PathDefs.SignalsDirectoryName);
        }

        public IEnumerable<SignalsGroup> GetSignalsGroups(string fileName, string dirName)
        {
            // An empty dirName reads the file directly from the Signals folder; any other value
            // reads it from that named subfolder.
            string filePath = dirName != string.Empty ? Path.Combine(_signalDirPath, dirName, fileName) : Path.Combine(_signalDirPath, fileName);
            // The existence check sits outside the try, so its message reaches callers unwrapped.
            // Read or parse failures below are rethrown with only the original message appended.
            if (!File.Exists(filePath))
            {
                throw new Exception("Signals file does not exist.");
            }

            try
            {
                using var reader = new StreamReader(filePath);
                var json = reader.ReadToEnd();
                return JsonConvert.DeserializeObject<IEnumerable<SignalsGroup>>(json);
            }
            catch (Exception e)
            {
                throw new Exception("Signals file could not be read - " + e.Message);
            }
        }
    }
}
