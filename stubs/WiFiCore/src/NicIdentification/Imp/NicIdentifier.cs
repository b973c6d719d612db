// The project's NIC identification (no table given), kept with the Wi-Fi driver access layer's
// stand-ins: names come from the table nic_names.json in the stand-in folder,
// {"hw":{"<hex id>":"<MAC name>"},"rf":{"<hex id>":"<RF name>"}}, e.g. {"hw":{"0x2F0":"Blazar"}}.
using System;
using System.IO;
using System.Text.Json;
using NicIdentification.Api;
using WiFi.Core.StandIn;

namespace NicIdentification.Imp
{
    public class NicIdentifier : INicIdentifier
    {
        private NicIdentifier()
        {
        }

        public static INicIdentifier CreateNewNicIdentifier()
        {
            return new NicIdentifier();
        }

        public string FindHwName(uint hwId, bool isValid)
        {
            return FindName("hw", hwId, isValid);
        }

        public string FindRfName(uint rfId, bool isValid)
        {
            return FindName("rf", rfId, isValid);
        }

        private static string FindName(string kind, uint id, bool isValid)
        {
            if (!isValid)
                return null;

            using JsonDocument table = JsonDocument.Parse(File.ReadAllText(StandInFiles.GetPath("nic_names.json")));
            foreach (JsonProperty name in table.RootElement.GetProperty(kind).EnumerateObject())
            {
                if (Convert.ToUInt32(name.Name, 16) == id)
                    return name.Value.GetString();
            }

            return null;
        }
    }
}
