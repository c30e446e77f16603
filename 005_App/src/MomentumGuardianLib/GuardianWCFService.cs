/*
 * Offers registry, Windows service and file operations as a per-call WCF service, so every call
 * gets a new instance and nothing is kept between calls. Registry calls resolve a hive name
 * through GetHive, then open, create or delete below it; reads return defaults when a key or value
 * is absent. Service calls use ServiceController, command lines run through ExecCommand, and WMI
 * is reached through GetServiceObject. Most operations turn failures into false, an empty string
 * or -1. The service start and stop methods and the registry write and delete methods let
 * exceptions through instead.
 */
using System;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceProcess;
using Microsoft.Win32;
using static MomentumGuardianLib.ShellCommand;

namespace MomentumGuardianLib
{
    /// <summary>
    /// The Guardian's operations: registry, Windows-service and file work done on behalf of the
    /// other programs, as their local fallbacks do it. Hives are named HKEY_LOCAL_MACHINE,
    /// HKEY_CURRENT_USER, HKEY_CLASSES_ROOT, HKEY_CURRENT_CONFIG or HKEY_USERS.
    /// </summary>
    [UserLogging]
    [SendReceiveBehavior]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class GuardianWCFService : IGuardianWCFService
    {
        /// <summary>
        /// This is the WMI class that GetServiceObject addresses by service name.
        /// </summary>
        private const string ServiceClass = "Win32_Service";

        /// <summary>
        /// Surrounding whitespace is trimmed, but the match is case-sensitive, so "hkey_users"
        /// throws ArgumentException. A null name throws NullReferenceException from Trim.
        /// </summary>
        private static RegistryKey GetHive(string strRegHive)
        {
            switch (strRegHive.Trim())
            {
                case "HKEY_LOCAL_MACHINE": return Registry.LocalMachine;
                case "HKEY_CURRENT_USER": return Registry.CurrentUser;
                case "HKEY_CLASSES_ROOT": return Registry.ClassesRoot;
                case "HKEY_CURRENT_CONFIG": return Registry.CurrentConfig;
                case "HKEY_USERS": return Registry.Users;
                default: throw new ArgumentException("Unknown registry hive: " + strRegHive, "strRegHive");
            }
        }

        /// <summary>
        /// OpenSubKey returns null for a missing subkey, and callers treat that as "not found". The
        /// key is opened read-only unless bWritable is set.
        /// </summary>
        private static RegistryKey OpenKey(string strRegHive, string strRegKey, bool bWritable = false)
        {
            return GetHive(strRegHive).OpenSubKey(strRegKey, bWritable);
        }

        /// <summary>
        /// A missing key yields null through ?., the same as a missing value, so callers cannot
        /// tell the two apart.
        /// </summary>
        private static object GetValue(string strRegHive, string strRegKey, string strRegValName)
        {
            using (RegistryKey regKey = OpenKey(strRegHive, strRegKey))
            {
                return regKey?.GetValue(strRegValName);
            }
        }

        /// <summary>
        /// CreateSubKey opens the key when it exists and creates it, with any missing parents, when
        /// it does not. A missing key is therefore not an error for the setters.
        /// </summary>
        private static void SetValue(string strRegHive, string strRegKey, string strRegValName, object oValue, RegistryValueKind kind)
        {
            using (RegistryKey regKey = GetHive(strRegHive).CreateSubKey(strRegKey))
            {
                regKey.SetValue(strRegValName, oValue, kind);
            }
        }

        public bool RegKeyExists(string strRegHive, string strRegKey)
        {
            using (RegistryKey regKey = OpenKey(strRegHive, strRegKey))
            {
                return regKey != null;
            }
        }

        public bool RegValueExists(string strRegHive, string strRegKey, string strRegValName)
        {
            return GetValue(strRegHive, strRegKey, strRegValName) != null;
        }

        /// <summary>
        /// Also returns true when the key already existed, since CreateSubKey opens existing keys.
        /// </summary>
        public bool RegCreateSubKey(string strRegHive, string strRegKey)
        {
            using (RegistryKey regKey = GetHive(strRegHive).CreateSubKey(strRegKey))
            {
                return regKey != null;
            }
        }

        /// <summary>
        /// Registry.DeleteSubKey throws when the key has subkeys of its own and, in this
        /// one-argument form, when the key does not exist.
        /// </summary>
        public void RegDeleteSubKey(string strRegHive, string strRegKey)
        {
            GetHive(strRegHive).DeleteSubKey(strRegKey);
        }

        /// <summary>
        /// The key is opened writable because DeleteValue needs write access. DeleteValue throws
        /// ArgumentException when the value does not exist.
        /// </summary>
        public void RegDeleteValue(string strRegHive, string strRegKey, string strRegValName)
        {
            using (RegistryKey regKey = OpenKey(strRegHive, strRegKey, true))
            {
                if (regKey == null)
                    throw new ArgumentException("No such registry key: " + strRegKey, "strRegKey");
                regKey.DeleteValue(strRegValName);
            }
        }

        /// <summary>
        /// There are three outcomes: a missing value gives strDefault, non-empty text is returned
        /// as it is, and empty text gives strDefault when bDefaultIfEmpty is set, otherwise
        /// string.Empty. A value holding "" with strDefault "x" therefore returns "x" by default.
        /// </summary>
        public string GetRegStringValue(string strRegHive, string strRegKey, string strRegValName, string strDefault = "", bool bDefaultIfEmpty = true)
        {
            object oVal = GetValue(strRegHive, strRegKey, strRegValName);
            if (oVal == null)
                return strDefault;
            string strVal = oVal.ToString();
            if (!string.IsNullOrEmpty(strVal))
                return strVal;
            return bDefaultIfEmpty ? strDefault : string.Empty;
        }

        /// <summary>
        /// Returns null when the value is missing or is not a multi-string, because the as cast
        /// yields null for any other type.
        /// </summary>
        public string[] GetRegMultiStringValue(string strRegHive, string strRegKey, string strRegValName)
        {
            return GetValue(strRegHive, strRegKey, strRegValName) as string[];
        }

        /// <summary>
        /// A missing value returns iDefaultVal. A value that Convert.ToInt32 rejects, such as the
        /// text "abc" or a QWORD too large for an int, returns -1 whatever default was passed.
        /// </summary>
        public int GetRegIntValue(string strRegHive, string strRegKey, string strRegValName, int iDefaultVal = -1)
        {
            object oVal = GetValue(strRegHive, strRegKey, strRegValName);
            if (oVal == null)
                return iDefaultVal;
            try
            {
                return Convert.ToInt32(oVal);
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Follows the same rules with Convert.ToInt64: a missing value gives lDefaultVal and an
        /// unconvertible one gives -1.
        /// </summary>
        public long GetRegLongValue(string strRegHive, string strRegKey, string strRegValName, long lDefaultVal = -1)
        {
            object oVal = GetValue(strRegHive, strRegKey, strRegValName);
            if (oVal == null)
                return lDefaultVal;
            try
            {
                return Convert.ToInt64(oVal);
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Convert.ToBoolean takes stored numbers, where nonzero is true, and the strings "True"
        /// and "False". Anything else, such as the text "1", falls back to bDefaultToTrue.
        /// </summary>
        public bool GetRegBoolValue(string strRegHive, string strRegKey, string strRegValName, bool bDefaultToTrue = false)
        {
            object oVal = GetValue(strRegHive, strRegKey, strRegValName);
            try
            {
                return oVal == null ? bDefaultToTrue : Convert.ToBoolean(oVal);
            }
            catch
            {
                return bDefaultToTrue;
            }
        }

        public void SetRegStringValue(string strRegHive, string strRegKey, string strRegValName, string strInput)
        {
            SetValue(strRegHive, strRegKey, strRegValName, strInput, RegistryValueKind.String);
        }

        public void SetRegIntValue(string strRegHive, string strRegKey, string strRegValName, int iInput)
        {
            // Ints are written as DWORD and longs as QWORD, matching what the getters convert
            // back.
            SetValue(strRegHive, strRegKey, strRegValName, iInput, RegistryValueKind.DWord);
        }

        public void SetRegLongValue(string strRegHive, string strRegKey, string strRegValName, long lInput)
        {
            SetValue(strRegHive, strRegKey, strRegValName, lInput, RegistryValueKind.QWord);
        }

        public void SetRegBoolValue(string strRegHive, string strRegKey, string strRegValName, bool bInput)
        {
            // Booleans are stored as DWORD 1 or 0. GetRegBoolValue reads them back through
            // Convert.ToBoolean on the int.
            SetValue(strRegHive, strRegKey, strRegValName, bInput ? 1 : 0, RegistryValueKind.DWord);
        }

        /// <summary>
        /// False also where the services can't be listed (Mono on Linux has no ServiceController).
        /// </summary>
        public bool IsServiceInstalled(string serviceName)
        {
            try
            {
                // Names are compared ignoring case, so "spooler" finds "Spooler". Any exception
                // while listing gives false, the same answer as "not installed".
                foreach (ServiceController service in ServiceController.GetServices())
                {
                    if (string.Equals(service.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public bool IsServiceRunning(string serviceName)
        {
            try
            {
                // A service that does not exist makes Status throw. The catch turns that into
                // false, the same answer as any status other than Running.
                using (ServiceController service = new ServiceController(serviceName))
                {
                    return service.Status == ServiceControllerStatus.Running;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string InstallOldDICOMService(string strServiceExe)
        {
            // Returns empty without running anything when the file is absent. Otherwise the exe
            // runs with -i through ExecCommand, and its returned text is passed back.
            return File.Exists(strServiceExe) ? ExecCommand(strServiceExe + " -i") : string.Empty;
        }

        public string UninstallService(string strServiceName)
        {
            // A null name, or one containing any of the listed characters, returns empty without
            // running SC. Any other name is appended to the command as it is.
            if (strServiceName == null || strServiceName.IndexOfAny(new[] { '&', '|', '<', '>', '^', '"', '%', ';', '$', '`' }) >= 0)
                return string.Empty;
            return ExecCommand("SC DELETE " + strServiceName);
        }

        public string InstallDotNet40Service(string strServiceExe, bool bUninstall = false)
        {
            // InstallUtil.exe is looked up in the directory of the runtime that hosts this
            // process.
            string strInstallUtilExe = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "InstallUtil.exe");
            if (!File.Exists(strServiceExe) || !File.Exists(strInstallUtilExe))
                return string.Empty;
            // bUninstall chooses /u over /i. The service path is wrapped in quotes, so paths with
            // spaces reach InstallUtil as one argument.
            return ExecCommand(strInstallUtilExe + (bUninstall ? " /u" : " /i") + " \"" + strServiceExe + "\"");
        }

        /// <summary>
        /// A service that can't be started in time, or can't be controlled here, faults the call.
        /// </summary>
        public void StartService(string serviceName, int timeoutMilliseconds)
        {
            using (ServiceController service = new ServiceController(serviceName))
            {
                service.Start();
                // WaitForStatus throws TimeoutException when Running is not reached within
                // timeoutMilliseconds.
                service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(timeoutMilliseconds));
            }
        }

        public void StopService(string serviceName, int timeoutMilliseconds)
        {
            using (ServiceController service = new ServiceController(serviceName))
            {
                // Mirrors StartService but waits for Stopped. The same timeout rule applies.
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(timeoutMilliseconds));
            }
        }

        private static ManagementObject GetServiceObject(string hostname, string serviceName)
        {
            // The path points at the root\cimv2 namespace on hostname, and the key selects
            // Win32_Service by Name. Services are therefore found by service name, not by display
            // name.
            return new ManagementObject("\\\\" + hostname + "\\root\\cimv2", ServiceClass + ".Name='" + serviceName + "'", null);
        }

        /// <summary>
        /// Empty where the property can't be read (Mono on Linux has no WMI).
        /// </summary>
        public string GetServiceProperty(string hostname, string serviceName, string propName)
        {
            try
            {
                using (ManagementObject objService = GetServiceObject(hostname, serviceName))
                {
                    // A property whose value is null makes ToString throw, and that case also ends
                    // in string.Empty.
                    return objService[propName].ToString();
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The WMI method's ReturnValue (0 is success, and so is a property that already has the
        /// value); -1 where the method can't be called (Mono on Linux has no WMI).
        /// </summary>
        public int ChangeServiceProperty(string hostname, string serviceName, string strMethodName, string propName, string propValue)
        {
            try
            {
                using (ManagementObject objService = GetServiceObject(hostname, serviceName))
                {
                    // Both sides are trimmed before an ordinal, case-sensitive comparison.
                    if (objService[propName].ToString().Trim() == propValue.Trim())
                        return 0;
                    // Only propName is set on the parameter object, so any other parameter of
                    // strMethodName stays unset.
                    ManagementBaseObject invokeParams = objService.GetMethodParameters(strMethodName);
                    invokeParams[propName] = propValue;
                    // ReturnValue is read from the out-parameters object that InvokeMethod returns
                    // and converted with Convert.ToInt32.
                    return Convert.ToInt32(objService.InvokeMethod(strMethodName, invokeParams, null)["ReturnValue"]);
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public bool TouchFile(string strFile)
        {
            try
            {
                // OpenOrCreate creates an empty file when none exists and leaves an existing
                // file's content alone. The empty using block just closes the handle before the
                // timestamp is set.
                using (FileStream f = File.Open(strFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                }
                // The current UTC time is written explicitly, because opening an existing file
                // without writing to it leaves its write time unchanged.
                File.SetLastWriteTimeUtc(strFile, DateTime.UtcNow);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool MoveFile(string sourceFile, string destFile)
        {
            try
            {
                // The move is done as a copy followed by a delete. Copy without overwrite fails
                // when destFile exists. A failing Delete returns false even though the copy has
                // already been made.
                File.Copy(sourceFile, destFile);
                File.Delete(sourceFile);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool CopyFile(string sourceFile, string destFile, bool bOverwrite = true)
        {
            try
            {
                // bOverwrite defaults to true here, unlike the two-argument form of File.Copy,
                // which never overwrites.
                File.Copy(sourceFile, destFile, bOverwrite);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool WriteStreamToNewFile(StreamToFileData streamData)
        {
            try
            {
                // FileMode.Create replaces an existing file, and FileShare.None keeps other
                // openers out while writing. The stream is rewound first, so it must support
                // seeking; a stream that cannot seek throws, and the method returns false.
                using (FileStream outputStream = File.Open(streamData.FileName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    streamData.DataStream.Seek(0, SeekOrigin.Begin);
                    streamData.DataStream.CopyTo(outputStream);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
