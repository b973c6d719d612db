// Stand-in for WMI's query members of the System.Management package (ManagementObjectSearcher,
// Properties["..."].Value), compiled instead of the package where WMI does not exist (not Windows).
// The instances of the class that the query names after FROM are read from <class>.json in the
// folder named by WTF_STANDIN_DIR (default: `standin` beside the program), e.g. Win32_PnPEntity.json:
// [{"Name":"Wi-Fi adapter","Status":"Error"}]; a property missing there has the value null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using WiFi.Core.StandIn;

namespace System.Management
{
    internal class ManagementObjectSearcher
    {
        private readonly string m_ClassName;

        /// <summary>
        /// The scope is not read: there is one namespace of classes.
        /// </summary>
        internal ManagementObjectSearcher(string scope, string queryString)
        {
            m_ClassName = Regex.Match(queryString, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
        }

        internal IEnumerable<ManagementBaseObject> Get()
        {
            return JArray.Parse(File.ReadAllText(StandInFiles.GetPath(m_ClassName + ".json")))
                .Select(instance => new ManagementBaseObject((JObject)instance)).ToList();
        }
    }

    internal class ManagementBaseObject
    {
        internal ManagementBaseObject(JObject instance)
        {
            Properties = new PropertyDataCollection(instance);
        }

        internal PropertyDataCollection Properties { get; }
    }

    internal class PropertyDataCollection
    {
        private readonly JObject m_Instance;

        internal PropertyDataCollection(JObject instance)
        {
            m_Instance = instance;
        }

        internal PropertyData this[string propertyName] => new PropertyData { Value = (m_Instance[propertyName] as JValue)?.Value };
    }

    internal class PropertyData
    {
        internal object Value { get; set; }
    }
}
