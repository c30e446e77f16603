using System;
using System.IO;
using System.Linq;
using System.Text;
using IniParser.Model;
using IniParser.Model.Configuration;
using IniParser.Model.Formatting;
using MomentumGuardianLib;

namespace PelvoNo
{
    public partial class MomentumTools
    {
        /// <summary>
        /// Where a text first stands in a file (0-based), -1 when it is not there.
        /// </summary>
        public static int FileGetStringPosition(string strFile, string strText)
        {
            return File.ReadAllText(strFile).IndexOf(strText, StringComparison.Ordinal);
        }

        /// <summary>
        /// The text of a file from a position, at most that long.
        /// </summary>
        public static string StringGet(string strFile, int iStart, int iLength)
        {
            return File.ReadAllText(strFile).FriendlySubstring(iStart, iLength);
        }

        /// <summary>
        /// Whether the file holds exactly this text.
        /// </summary>
        public static bool FileTextMatch(string strFile, string strText)
        {
            return File.ReadAllText(strFile) == strText;
        }

        public static bool HasKey(KeyDataCollection keys, string strKey)
        {
            return keys.ContainsKey(strKey);
        }

        public static bool HasKey(SectionDataCollection sections, string strSection)
        {
            return sections.ContainsSection(strSection);
        }

        /// <summary>
        /// Whether a service runs; bChecked is false when that could not be asked.
        /// </summary>
        public static bool bServiceIsRunning(string strServiceName, out bool bChecked)
        {
            bool bExceptionThrown;
            bool bRunning = IsServiceRunning(strServiceName, out bExceptionThrown);
            bChecked = !bExceptionThrown;
            return bRunning;
        }
    }

    /// <summary>
    /// The services of this machine.
    /// </summary>
    public static class Service
    {
        public static bool bServiceExists(string strServiceName, out bool bExists)
        {
            bExists = new GuardianWCFService().IsServiceInstalled(strServiceName);
            return bExists;
        }
    }

    /// <summary>
    /// Writes ini data as MySQL and MariaDB read their option files: a key without a value (such
    /// as log_bin) stands alone, the others as key=value, the global keys before the sections.
    /// </summary>
    public class MySqlIniDataFormatter : IIniDataFormatter
    {
        public IniParserConfiguration Configuration { get; set; } = new IniParserConfiguration();

        public string IniDataToString(IniData iniData)
        {
            var sb = new StringBuilder();
            WriteKeys(sb, iniData.Global);
            foreach (SectionData section in iniData.Sections)
            {
                sb.AppendLine("[" + section.SectionName + "]");
                WriteKeys(sb, section.Keys);
            }
            return sb.ToString();
        }

        private static void WriteKeys(StringBuilder sb, KeyDataCollection keys)
        {
            foreach (KeyData key in keys)
            {
                sb.AppendLine(string.IsNullOrEmpty(key.Value) ? key.KeyName : key.KeyName + "=" + key.Value);
            }
        }
    }
}

namespace PelvoNo.Constants
{
    public static class MySqlTools
    {
        /// <summary>
        /// The database service that the installer sets up.
        /// </summary>
        public const string DatabaseServiceName = Globals.conMariaDBServiceName;
    }
}
