using System;
using System.IO;
using System.Management;
using System.Diagnostics;
using System.Data.Common;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using System.Drawing.Imaging;
using IniParser;
using IniParser.Model;
using PelvoNo.Constants;
using System.Text;
using System.Reflection;
using System.Net.Http;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon;
using System.ServiceProcess;
using System.Numerics;
using System.Security.Policy;
using System.Security.Cryptography;
using IniParser.Model.Formatting;
using MySql.Data;
using Accord.Math;

namespace PelvoNo
{
    public partial class MomentumTools
    {
        #region Public Methods

        /// <summary>
        /// Adds or removes the binary log keys in the [MySqld] section of the server config file,
        /// whose path is read from the registry. bChangesMade is set only when a key is actually
        /// added or removed, so a second call with the same flag reports no changes. Returns true
        /// only when changes were made, the backup succeeded, the formatted output is longer than
        /// 10 bytes, FileTextMatch returns false and the section was written back. Every failure
        /// path logs under "BinaryLogToggle" and returns false.
        /// </summary>
        public static bool SetMariaDbBinaryLogEnabled(bool bEnabled, out bool bChangesMade)
        {
            bool bResult = false;
            bChangesMade = false;

            // Get the MySQL configuration file path
            string MySqlConfigFile;
            // The registry key is fixed to the MariaDB 10.3 (x64) install. The "" default leaves
            // the path empty when the value is missing, which the next check catches.
            PelvoNo.MomentumTools.GetRegStringValue("HKEY_LOCAL_MACHINE", "SOFTWARE\\MySQL AB\\MariaDB 10.3 (x64)", "config-file", out MySqlConfigFile, "", true);

            // Make sure we are not dealing with an empty string
            if (!string.IsNullOrWhiteSpace(MySqlConfigFile))
            {
                // Make sure the file exists
                if (System.IO.File.Exists(MySqlConfigFile))
                {
                    // Read the current configuration file
                    try
                    {
                        // Get start and end positions of the [MySqld] section in the configuration file
                        int nPos_mysqldSectionStart = MomentumTools.FileGetStringPosition(MySqlConfigFile, "[MySqld]");
                        // Only a positive position counts as found. Zero or a negative result
                        // takes the "section missing" path.
                        if (nPos_mysqldSectionStart > 0)
                        {
                            // The [MySqld] section is taken to end where [MySqldump] begins, so
                            // that header must come after [MySqld] in the file.
                            int nPos_mysqldSectionEnd = MomentumTools.FileGetStringPosition(MySqlConfigFile, "[MySqldump]");
                            // For example, [MySqld] at 100 and [MySqldump] at 500 give a start of
                            // 108 after skipping the 8-character header, and a length of 392.
                            if (nPos_mysqldSectionEnd > 0)
                            {
                                // Adjust start position for length of search string
                                nPos_mysqldSectionStart = nPos_mysqldSectionStart + "[MySqld]".Length;

                                // Get the length of the section
                                int nSectionTextLength = nPos_mysqldSectionEnd - nPos_mysqldSectionStart;

                                // Extract the bit of text we need for our ini file parser
                                string strSection = PelvoNo.MomentumTools.StringGet(MySqlConfigFile, nPos_mysqldSectionStart, nSectionTextLength);

                                // Create the ini file parser
                                var parser = new IniParser.FileIniDataParser();

                                // Load our section to the parser
                                IniParser.Model.IniData oIniData = parser.Parser.Parse(strSection);

                                // Does this version of MariaDb have a log_binary parameter?
                                IniParser.Model.KeyDataCollection oParams;
                                // The extracted text has no [MySqld] header, so its keys parse
                                // into Global. A section literally named log_bin is the fallback.
                                // Where no log_bin key exists yet, Global is used so the keys
                                // can be added there.
                                if (PelvoNo.MomentumTools.HasKey(oIniData.Global, "log_bin"))
                                {
                                    oParams = oIniData.Global;
                                }
                                else if (PelvoNo.MomentumTools.HasKey(oIniData.Sections, "log_bin"))
                                {
                                    oParams = oIniData.Sections["log_bin"];
                                }
                                else
                                {
                                    // No log_bin key yet, so use the section's own keys
                                    oParams = oIniData.Global;
                                }

                                if (oParams != null)
                                {
                                    if (bEnabled)
                                    {
                                        // Turn the log bin parameter enabled bit on
                                        if (!PelvoNo.MomentumTools.HasKey(oParams, "log_bin"))
                                        {
                                            bool bReturn = oParams.AddKey("log_bin");
                                            bChangesMade = true;
                                        }

                                        // Add the log_bin_index parameter if it isn't there
                                        if (!PelvoNo.MomentumTools.HasKey(oParams, "log_bin_index"))
                                        {
                                            // The index path is fixed to the MariaDB 10.3 data
                                            // folder and uses forward slashes.
                                            bool bReturn = oParams.AddKey("log_bin_index", @"C:/ProgramData/MariaDB/MariaDB Server 10.3/Data/mysql-bin.index");
                                            bChangesMade = true;
                                        }

                                        // Turn total log files param on
                                        if (!PelvoNo.MomentumTools.HasKey(oParams, "total_log_files"))
                                        {
                                            bool bReturn = oParams.AddKey("total_log_files", "2");
                                            bChangesMade = true;
                                        }

                                        // Turn max binlog file size parameter on
                                        if (!PelvoNo.MomentumTools.HasKey(oParams, "max_binlog_size"))
                                        {
                                            // 80000000 bytes is about 80 MB, or roughly 76.3 MiB.
                                            bool bReturn = oParams.AddKey("max_binlog_size", "80000000"); //We probably don' want this to be unlimited
                                            bChangesMade = true;
                                        }
                                    }
                                    else
                                    {
                                        // Turn the log bin parameter enabled bit off
                                        if (PelvoNo.MomentumTools.HasKey(oParams, "log_bin"))
                                        {
                                            // Each key is removed only if present, so a config
                                            // without these keys leaves bChangesMade false.
                                            bool bToggle = oParams.RemoveKey("log_bin");
                                            bChangesMade = true;
                                        }

                                        // Turn the log bin index parameter off
                                        if (PelvoNo.MomentumTools.HasKey(oParams, "log_bin_index"))
                                        {
                                            bool bToggle = oParams.RemoveKey("log_bin_index");
                                            bChangesMade = true;
                                        }

                                        // Turn total log files param off
                                        if (PelvoNo.MomentumTools.HasKey(oParams, "total_log_files"))
                                        {
                                            bool bToggle = oParams.RemoveKey("total_log_files");
                                            bChangesMade = true;
                                        }

                                        // Turn the binlog file size parameter off
                                        if (PelvoNo.MomentumTools.HasKey(oParams, "max_binlog_size"))
                                        {
                                            bool bReturn = oParams.RemoveKey("max_binlog_size");
                                            bChangesMade = true;
                                        }
                                    }

                                    // Save changes if any were made
                                    if (bChangesMade)
                                    {
                                        // Save a backup copy
                                        string strBackupFile = MySqlConfigFile + ".bak";

                                        // Get the orig file and make sure we can make a copy
                                        if (PelvoNo.MomentumTools.CopyFile(MySqlConfigFile, strBackupFile, true))
                                        {
                                            // Convert our ini to a string we can save to our file
                                            MemoryStream oStream = new MemoryStream();
                                            // UTF8Encoding(false) writes no byte order mark at the
                                            // start of the output.
                                            StreamWriter oIniWriter = new System.IO.StreamWriter(oStream, new UTF8Encoding(false));
                                            MySqlIniDataFormatter oFormatter = new MySqlIniDataFormatter();
                                            oFormatter.Configuration.CommentString = string.Empty; // message this to avoid adding comments to our file
                                            parser.WriteData(oIniWriter, oIniData, oFormatter);
                                            oIniWriter.Close();

                                            if (oStream.Length > 10) // 10 is a random number... we just want to make sure the stream contains data
                                            {
                                                // Replace with our updated file if different
                                                if (!PelvoNo.MomentumTools.FileTextMatch(MySqlConfigFile, strSection))
                                                {
                                                    // The section's text between its header and [MySqldump] is
                                                    // replaced by the updated keys.
                                                    string strConfig = File.ReadAllText(MySqlConfigFile);
                                                    File.WriteAllText(MySqlConfigFile, strConfig.Substring(0, nPos_mysqldSectionStart) + Environment.NewLine + Encoding.UTF8.GetString(oStream.ToArray()) + strConfig.Substring(nPos_mysqldSectionEnd));
                                                    bResult = true;

                                                    // Starts from the last error message held in
                                                    // Globals. When the extracted section is not blank,
                                                    // the name of the calling method is appended.
                                                    string strLastError = PelvoNo.Constants.Globals.strLastErrorMessage;

                                                    // We now need to append our changes to our file
                                                    if (!string.IsNullOrWhiteSpace(strSection))
                                                    {
                                                        // StackFrame(1) is the caller of this method. The
                                                        // name it reports can shift if the JIT inlines
                                                        // methods.
                                                        strLastError = PelvoNo.Constants.Globals.strLastErrorMessage + ". Called by " + new System.Diagnostics.StackFrame(1).GetMethod().Name + "] - ";
                                                    }

                                                    PelvoNo.Logging.Common.Log("BinaryLogToggle", strLastError);
                                                }
                                            }
                                            else
                                            {
                                                bResult = false;
                                                // Reached when the formatted ini is 10 bytes or
                                                // shorter.
                                                PelvoNo.Logging.Common.Log("BinaryLogToggle", "Changes to config not saved. Updated configuration is empty");
                                            }
                                        }
                                        else
                                        {
                                            bResult = false;
                                            // The config is left untouched when the backup copy
                                            // cannot be made.
                                            PelvoNo.Logging.Common.Log("BinaryLogToggle", "Changes to config not saved. Could not back up original - " + PelvoNo.Constants.Globals.strLastErrorMessage);
                                        }
                                    }
                                    else
                                    {
                                        bResult = false;
                                        // Reached when every key was already in the requested
                                        // state.
                                        PelvoNo.Logging.Common.Log("BinaryLogToggle", "No changes to config required");
                                    }
                                }
                                else
                                {
                                    bResult = false;
                                    PelvoNo.Logging.Common.Log("BinaryLogToggle", "[MySqld] section missing in " + MySqlConfigFile);
                                }
                            }
                            else
                            {
                                bResult = false;
                                PelvoNo.Logging.Common.Log("BinaryLogToggle", "[MySqldump] section missing in " + MySqlConfigFile);
                            }
                        }
                        else
                        {
                            bResult = false;
                            PelvoNo.Logging.Common.Log("BinaryLogToggle", "[MySqld] section missing in " + MySqlConfigFile);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        bResult = false;
                        PelvoNo.Logging.Common.Log(Logging.LogLevel.Error, ex.Message, ex.Message, ex);
                    }
                }
                else
                {
                    bResult = false;
                    PelvoNo.Logging.Common.Log("BinaryLogToggle", "MySQL config file (" + MySqlConfigFile + " not found");
                }
            }
            else
            {
                bResult = false;
                PelvoNo.Logging.Common.Log("BinaryLogToggle", "Cannot get MySQL config file path from Windows Registry");
            }

            return bResult;
        }

        /// <summary>
        /// Tries to determine the name of the MySQL or if not installed the MariaDB service
        /// </summary>
        /// <returns></returns>
        public static string GetDbServiceName()
        {
            // Returns an empty string when no known service exists or when a lookup throws.
            string strResult = "";

            // Any exception from the service lookups is swallowed and the empty result is
            // returned.
            try
            {
                bool bExists = false;

                // The first match wins. The configured name is tried first, then plain MySQL, then
                // the MariaDB names from the unversioned one upward, so with several installed the
                // earliest in this order is returned.
                if (PelvoNo.Service.bServiceExists(MySqlTools.DatabaseServiceName, out bExists))
                { // MySQL DB service name
                    strResult = PelvoNo.Constants.MySqlTools.DatabaseServiceName;
                }
                else if (PelvoNo.Service.bServiceExists("MySQL", out bExists))
                { // Plain MySQL
                    strResult = "MySQL";
                }
                else if (PelvoNo.Service.bServiceExists("MariaDB", out bExists))
                { // MariaDB after v10.1?
                    strResult = "MariaDB";
                }
                else if (PelvoNo.Service.bServiceExists("MariaDB10.1", out bExists))
                { // MariaDB after v10.1?
                    strResult = "MariaDB10.1";
                }
                else if (PelvoNo.Service.bServiceExists("MariaDB10.2", out bExists))
                { // MariaDB after v10.2
                    strResult = "MariaDB10.2";
                }
                else if (PelvoNo.Service.bServiceExists("MariaDB10.3", out bExists))
                { // MariaDB after v10.3
                    strResult = "MariaDB10.3";
                }
                else if (PelvoNo.Service.bServiceExists("MariaDB10.4", out bExists))
                { // MariaDB after v10.4
                    strResult = "MariaDB10.4";
                }
                else if (PelvoNo.Service.bServiceExists("MariaDB10.5", out bExists))
                { // MariaDB after v10.5
                    strResult = "MariaDB10.5";
                }
                else if (PelvoNo.Service.bServiceExists("MariaDB10.6", out bExists))
                { // MariaDB after v10.6
                    strResult = "MariaDB10.6";
                }
            }
            catch { }

            return strResult;
        }

        public static bool IsMySqlRunning()
        {
            bool bResult = false;

            // With no service name found, the method returns false without querying any service.
            string strDbServiceName = PelvoNo.MomentumTools.GetDbServiceName();
            if (!string.IsNullOrWhiteSpace(strDbServiceName))
            {
                bool bCheck = false;
                bResult = PelvoNo.MomentumTools.bServiceIsRunning(strDbServiceName, out bCheck);
                if (true == bCheck & bResult == true)
                {
                    bResult = true;
                }
            }

            return bResult;
        }
        #endregion
    }

}
