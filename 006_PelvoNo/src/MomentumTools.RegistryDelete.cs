using DICOMSharp;
using EnterpriseServiceWrapper;
using MomentumIPC;
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.ServiceModel;
using System.Security.Cryptography;
using MySql.Data.MySqlClient;
using MomentumGuardianLib;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Security;
using System.Management;
using System.Diagnostics.Eventing.Reader;
using System.ServiceProcess;
using System.Windows;
using GemBox.Spreadsheet;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dicom;

namespace PelvoNo
{
    public partial class MomentumTools
    {
        /// <summary>
        /// Delete a registry sub-key. ONLY if the sub-key has no keys or values!
        /// </summary>
        /// <param name="strRegHive">Registry hive: HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER....</param>
        /// <param name="strRegKey">registry key, e.g. "Software\\Siemens Medical Systems\\Magnetom"</param>
        public static void RegDeleteSubKey(string strRegHive, string strRegKey)
        {
            bool bProxyOk = true;
            try
            {
                CreateGuardianWrapper();
                guardianService.Call((p) => p.RegDeleteSubKey(strRegHive, strRegKey));
            }
            catch (Exception ex)
            {
                string exMessage = ex.Message;
                // The inner exception message is appended after a blank line, because WCF failures
                // often carry the useful cause there.
                if (ex.InnerException != null)
                    exMessage = string.Format("{0}\n\n{1}", ex.Message, ex.InnerException.Message);
                bProxyOk = false;
                Logging.Common.Log("IGuardianWCFService.RegDeleteSubKey(" + strRegHive + ", " + strRegKey + ")", exMessage);
            }
            // Local deletion is a fallback: it runs only when the service call threw and this
            // process is not the service itself.
            if (!bProxyOk && !IsRunningAsService)
                RegDeleteSubKeyLocal(strRegHive, strRegKey);
        }

        /// <summary>
        /// Delete a registry sub-key. ONLY if the sub-key has no keys or values!
        /// </summary>
        /// <param name="strRegHive">Registry hive: HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER....</param>
        /// <param name="strRegKey">registry key, e.g. "Software\\Siemens Medical Systems\\Magnetom"</param>
        public static void RegDeleteSubKeyLocal(string strRegHive, string strRegKey)
        {
            // Null or empty hive or key is a silent no-op, as is an unrecognised hive below.
            if (string.IsNullOrEmpty(strRegHive) || string.IsNullOrEmpty(strRegKey))
                return;

            Microsoft.Win32.RegistryKey regRootKey = GetHiveRegKey(strRegHive);
            if (regRootKey == null)
                return;

            // DeleteSubKey throws if the sub-key still has child keys or does not exist, and the
            // exception reaches the caller of RegDeleteSubKey, because the fallback is outside the
            // try.
            regRootKey.DeleteSubKey(strRegKey);
        }

        /// <summary>
        /// Delete a registry value.
        /// </summary>
        /// <param name="strRegHive">Registry hive: HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER....</param>
        /// <param name="strRegKey">registry key, e.g. "Software\\Siemens Medical Systems\\Magnetom"</param>
        /// <param name="strRegValName">Name of value to delete</param>
        public static void RegDeleteValue(string strRegHive, string strRegKey, string strRegValName)
        {
            bool bProxyOk = true;
            try
            {
                CreateGuardianWrapper();
                guardianService.Call((p) => p.RegDeleteValue(strRegHive, strRegKey, strRegValName));
            }
            catch (Exception ex)
            {
                string exMessage = ex.Message;
                if (ex.InnerException != null)
                    exMessage = string.Format("{0}\n\n{1}", ex.Message, ex.InnerException.Message);
                bProxyOk = false;
                Logging.Common.Log("IGuardianWCFService.RegDeleteValue(" + strRegHive + ", " + strRegKey + ", " + strRegValName + ")", exMessage);
            }
            // Same fallback rule as RegDeleteSubKey: local deletion only after a failed service
            // call and only outside the service.
            if (!bProxyOk && !IsRunningAsService)
                RegDeleteValueLocal(strRegHive, strRegKey, strRegValName);
        }

        /// <summary>
        /// Delete a registry value.
        /// </summary>
        /// <param name="strRegHive">Registry hive: HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER....</param>
        /// <param name="strRegKey">registry key, e.g. "Software\\Siemens Medical Systems\\Magnetom"</param>
        /// <param name="strRegValName">Name of value to delete</param>
        public static void RegDeleteValueLocal(string strRegHive, string strRegKey, string strRegValName)
        {
            Microsoft.Win32.RegistryKey regCurKey = OpenRegKey(strRegHive, strRegKey, true);
            if (regCurKey == null)
                return;

            // DeleteValue throws if the value does not exist; that exception reaches the caller of
            // RegDeleteValue.
            regCurKey.DeleteValue(strRegValName);
            regCurKey.Close();
        }

        /// <summary>
        /// Set a string value in the registry.
        /// </summary>
        /// <param name="strRegHive">Registry hive: HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER....</param>
        /// <param name="strRegKey">registry key, e.g. "Software\\Siemens Medical Systems\\Magnetom"</param>
        /// <param name="strRegValName">Name of value to set</param>
        /// <param name="strInput">String value passed in</param>
        public static void SetRegStringValue(string strRegHive, string strRegKey, string strRegValName, string strInput)
        {
            try
            {
                CreateGuardianWrapper();
                guardianService.Call((p) => p.SetRegStringValue(strRegHive, strRegKey, strRegValName, strInput));
            }
            catch (Exception ex)
            {
                string exMessage = ex.Message;
                if (ex.InnerException != null)
                    exMessage = string.Format("{0}\n\n{1}", ex.Message, ex.InnerException.Message);
                // The logged text includes the value being written.
                Logging.Common.Log("IGuardianWCFService.SetRegStringValue(" + strRegHive + ", " + strRegKey + ", " + strRegValName + ", " + strInput + ")", exMessage);
            }
            // The local write runs whenever this is not the service, even after a successful
            // service call, so the value is written twice in that case; inside the service only
            // the service call writes.
            if (!IsRunningAsService)
            {
                // Get the registry key, and create it if it doesn't exist
                Microsoft.Win32.RegistryKey regCurKey = OpenRegKey(strRegHive, strRegKey, true);
                if (regCurKey == null)
                    return;

                // The key was opened writable by GetRegistryKey; the helper does not close it, so
                // the caller closes it after the write.
                SetRegStringValueLocal(regCurKey, strRegValName, strInput);

                regCurKey.Close();
            }
        }

        /// <summary>
        /// Set a string value in the registry
        /// </summary>
        public static void SetRegStringValueLocal(Microsoft.Win32.RegistryKey regKey, string strRegValName, string strInput)
        {
            if (regKey == null)
                return;

            // SetValue creates the value or overwrites an existing one, replacing its previous
            // kind with String.
            regKey.SetValue(strRegValName, strInput, Microsoft.Win32.RegistryValueKind.String);
        }

        /// <summary>
        /// Set a long value in the registry
        /// </summary>
        /// <param name="strRegHive">Registry hive: HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER....</param>
        /// <param name="strRegKey">registry key, e.g. "Software\\Siemens Medical Systems\\Magnetom"</param>
        /// <param name="strRegValName">Name of value to set</param>
        /// <param name="lInput">Integer value passed in</param>
        public static void SetRegLongValue(string strRegHive, string strRegKey, string strRegValName, long lInput)
        {
            try
            {
                CreateGuardianWrapper();
                guardianService.Call((p) => p.SetRegLongValue(strRegHive, strRegKey, strRegValName, lInput));
            }
            catch (Exception ex)
            {
                string exMessage = ex.Message;
                if (ex.InnerException != null)
                    exMessage = string.Format("{0}\n\n{1}", ex.Message, ex.InnerException.Message);
                Logging.Common.Log("IGuardianWCFService.SetRegLongValue(" + strRegHive + ", " + strRegKey + ", " + strRegValName + ", " + lInput + ")", exMessage);
            }
            if (!IsRunningAsService)
            {
                // Get the registry key, and create it if it doesn't exist
                Microsoft.Win32.RegistryKey regCurKey = OpenRegKey(strRegHive, strRegKey, true);
                if (regCurKey == null)
                    return;
                SetRegLongValueLocal(regCurKey, strRegValName, lInput);

                regCurKey.Close();
            }
        }

        public static void SetRegLongValueLocal(Microsoft.Win32.RegistryKey regKey, string strRegValName, long lInput)
        {
            if (regKey == null)
                return;

            // Stored as QWord, so the full 64-bit range is kept.
            regKey.SetValue(strRegValName, lInput, Microsoft.Win32.RegistryValueKind.QWord);
        }

        /// <summary>
        /// Set an integer value in the registry
        /// </summary>
        /// <param name="strRegHive">Registry hive: HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER....</param>
        /// <param name="strRegKey">registry key, e.g. "Software\\Siemens Medical Systems\\Magnetom"</param>
        /// <param name="strRegValName">Name of value to set</param>
        /// <param name="iInput">Integeger value passed in</param>
        public static void SetRegIntValue(string strRegHive, string strRegKey, string strRegValName, int iInput)
        {
            try
            {
                CreateGuardianWrapper();
                guardianService.Call((p) => p.SetRegIntValue(strRegHive, strRegKey, strRegValName, iInput));
            }
            catch (Exception ex)
            {
                string exMessage = ex.Message;
                if (ex.InnerException != null)
                    exMessage = string.Format("{0}\n\n{1}", ex.Message, ex.InnerException.Message);
                Logging.Common.Log("IGuardianWCFService.SetRegIntValue(" + strRegHive + ", " + strRegKey + ", " + strRegValName + ", " + iInput + ")", exMessage);
            }
            if (!IsRunningAsService)
            {
                Microsoft.Win32.RegistryKey regCurKey = OpenRegKey(strRegHive, strRegKey, true);
                if (regCurKey == null)
                    return;
                SetRegIntValueLocal(regCurKey, strRegValName, iInput);
                regCurKey.Close();
            }
        }

        public static void SetRegIntValueLocal(Microsoft.Win32.RegistryKey regKey, string strRegValName, int iInput)
        {
            if (regKey == null)
                return;
            // Stored as DWord, 32 bits.
            regKey.SetValue(strRegValName, iInput, Microsoft.Win32.RegistryValueKind.DWord);
        }

        /// <summary>
        /// Set a Boolean value in the registry.
        /// </summary>
        /// <param name="strRegHive">Registry hive: HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER....</param>
        /// <param name="strRegKey">registry key, e.g. "Software\\Siemens Medical Systems\\Magnetom"</param>
        /// <param name="strRegValName">Name of value to set</param>
        /// <param name="bInput">Boolean value passed in</param>
        public static void SetRegBoolValue(string strRegHive, string strRegKey, string strRegValName, bool bInput)
        {
            try
            {
                CreateGuardianWrapper();
                guardianService.Call((p) => p.SetRegBoolValue(strRegHive, strRegKey, strRegValName, bInput));
            }
            catch (Exception ex)
            {
                string exMessage = ex.Message;
                if (ex.InnerException != null)
                    exMessage = string.Format("{0}\n\n{1}", ex.Message, ex.InnerException.Message);
                Logging.Common.Log("IGuardianWCFService.SetRegBoolValue(" + strRegHive + ", " + strRegKey + ", " + strRegValName + ", " + bInput + ")", exMessage);
            }
            if (!IsRunningAsService)
            {
                // Get the registry key, and create it if it doesn't exist
                Microsoft.Win32.RegistryKey regCurKey = OpenRegKey(strRegHive, strRegKey, true);
                if (regCurKey == null)
                    return;
                SetRegBoolValueLocal(regCurKey, strRegValName, bInput);
                regCurKey.Close();
            }
        }

        public static void SetRegBoolValueLocal(Microsoft.Win32.RegistryKey regKey, string strRegValName, bool bInput)
        {
            if (regKey == null)
                return;
            // A bool is stored as DWord 1 or 0, so readers must treat any non-zero value as true.
            regKey.SetValue(strRegValName, bInput ? 1 : 0, Microsoft.Win32.RegistryValueKind.DWord);
        }

        /// <summary>
        /// Result has bNewVersionFound false whenever the link is unset, the download fails or the
        /// file is missing; the token is passed only to Task.Run, so cancellation is not observed
        /// once the work has started.
        /// </summary>
        public static async Task<NewVersionFoundRet> IsNewVersionFoundAsync(CancellationToken cancelToken)
        {
            return await Task.Run(() =>
            {
                NewVersionFoundRet ret = new NewVersionFoundRet();
                ret.NewVersionFound = false;

                String strLinkFile;
                GetRegStringValue("HKEY_LOCAL_MACHINE", Constants.Globals.conMomentumServiceRegKey, "SoftwareUpdateLink", out strLinkFile);

                if (String.IsNullOrEmpty(strLinkFile))
                {
                    return ret;
                }

                String folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download") + Path.DirectorySeparatorChar;  // Define folder to download file.

                if (!DownLoadFile(strLinkFile, folder))
                    return ret;

                String strXmlFile = folder + Path.GetFileName(strLinkFile);

                if (!File.Exists(strXmlFile))
                    return ret;

                // Blocks this worker thread until the parsing task finishes; an exception there
                // surfaces wrapped in an AggregateException.
                ret = Task.Run(() => getNewVersionInfo(true, strXmlFile)).Result;

                // The downloaded file is removed after parsing so a stale copy cannot be read on
                // the next check; if parsing threw, the file is left behind.
                if (File.Exists(strXmlFile))
                    File.Delete(strXmlFile);
                return ret;

            }, cancelToken);

        }

        /// <summary>
        /// Returns true if the named service exists; bExceptionThrown tells a failed check apart
        /// from an absent service, since both return false.
        /// </summary>
        public static bool IsServiceInstalled(string serviceName, out bool bExceptionThrown)
        {
            bool bRet = false;
            bExceptionThrown = false;
            try
            {
                CreateGuardianWrapper();
                bRet = guardianService.Call((p) => p.IsServiceInstalled(serviceName));
            }
            catch (Exception ex)
            {
                bExceptionThrown = true;
                string exMessage = string.Format("IGuardianWCFService.IsServiceInstalled({0}): {1}", serviceName, ex.Message);
                if (ex.InnerException != null)
                    exMessage = string.Format("{0}\nInner exception: {1}", exMessage, ex.InnerException.Message);
                Logging.Common.Log(string.Empty, exMessage);
            }
            // Outside the service the local check always runs, and its result and exception flag
            // replace whatever the service call returned, so the service answer only counts when
            // running as the service.
            if (!IsRunningAsService)
                return IsServiceInstalledLocal(serviceName, out bExceptionThrown);
            return bRet;
        }

        /// <summary>
        /// Matches against ServiceName only, not DisplayName; any enumeration error returns false
        /// with bExceptionThrown set.
        /// </summary>
        public static bool IsServiceInstalledLocal(string serviceName, out bool bExceptionThrown)
        {
            bool bRet = false;
            bExceptionThrown = false;
            try
            {
                ServiceController[] services = ServiceController.GetServices();
                if (services != null)
                {
                    for (int i = 0; i < services.Length; i++)
                    {
                        if (string.Equals(services[i].ServiceName, serviceName, StringComparison.OrdinalIgnoreCase))
                        {
                            bRet = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so callers must check bExceptionThrown rather
                // than rely on an exception.
                bExceptionThrown = true;
                Logging.Common.Log(string.Empty, string.Format("{0}: {1}", serviceName, ex.Message));
            }
            return bRet;
        }

    }
}
