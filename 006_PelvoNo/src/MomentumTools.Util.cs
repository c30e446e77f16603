using System;
using System.IO;
using System.Xml;

namespace PelvoNo
{
    public partial class MomentumTools
    {
        /// <summary>
        /// Settings kept as &lt;add key="…" value="…"/&gt; lines of an XML configuration file in
        /// the program's folder. A file name ending in ".config" holds them in the element named
        /// by the section; any other name is a path of elements (as "MomentumDICOMService/
        /// APISettings") in the program's own configuration file. A nested class, so that it runs
        /// without MomentumTools' own initialisation.
        /// </summary>
        public static class Util
        {
            public static void ReadStringValueFromConfig(string section, string configFile, string key, ref string value, string defaultValue, bool bTrim)
            {
                string stored = ReadValue(section, configFile, key);
                value = stored == null ? defaultValue : (bTrim ? stored.Trim() : stored);
            }

            public static void ReadIntegerValueFromConfig(string section, string configFile, string key, ref int value, int defaultValue)
            {
                value = int.TryParse(ReadValue(section, configFile, key), out int stored) ? stored : defaultValue;
            }

            /// <summary>
            /// A flag stored as 1 or 0 (as SaveIntegerValueToConfig writes it) or as true or false.
            /// </summary>
            public static void ReadBooleanValueFromConfig(string section, string configFile, string key, ref bool value, bool defaultValue)
            {
                string stored = ReadValue(section, configFile, key);
                if (int.TryParse(stored, out int number))
                    value = number != 0;
                else
                    value = bool.TryParse(stored, out bool flag) ? flag : defaultValue;
            }

            public static void SaveStringValueToConfig(string section, string configFile, string key, string value)
            {
                string path = ConfigPath(configFile);
                var doc = new XmlDocument();
                doc.Load(path);
                XmlElement element = doc.DocumentElement;
                foreach (string name in ElementPath(section, configFile))
                {
                    XmlElement child = element[name] ?? (XmlElement)element.AppendChild(doc.CreateElement(name));
                    element = child;
                }
                var entry = (XmlElement)element.SelectSingleNode("add[@key='" + key + "']");
                if (entry == null)
                {
                    entry = (XmlElement)element.AppendChild(doc.CreateElement("add"));
                    entry.SetAttribute("key", key);
                }
                entry.SetAttribute("value", value);
                doc.Save(path);
            }

            public static void SaveIntegerValueToConfig(string section, string configFile, string key, int value)
            {
                SaveStringValueToConfig(section, configFile, key, value.ToString());
            }

            /// <summary>
            /// The stored text of the key; null when the file, its element or the key is missing.
            /// </summary>
            private static string ReadValue(string section, string configFile, string key)
            {
                string path = ConfigPath(configFile);
                if (!File.Exists(path))
                    return null;
                var doc = new XmlDocument();
                doc.Load(path);
                XmlNode entry = doc.DocumentElement.SelectSingleNode(string.Join("/", ElementPath(section, configFile)) + "/add[@key='" + key + "']");
                return entry?.Attributes["value"]?.Value;
            }

            private static string ConfigPath(string configFile)
            {
                return configFile.EndsWith(".config", StringComparison.OrdinalIgnoreCase)
                    ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configFile)
                    : AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            }

            private static string[] ElementPath(string section, string configFile)
            {
                return configFile.EndsWith(".config", StringComparison.OrdinalIgnoreCase) ? new[] { section } : configFile.Split('/');
            }
        }
    }
}
