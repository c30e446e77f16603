/*
 * Checks a patient study record for required fields before export, maps registry hive names to
 * .NET registry root keys, and tests whether a guardian service can manage a registry key for the
 * caller. ValidatePatientStudyData reads instance settings that decide which optional fields are
 * required, and it reports a failure through an out code. OpenRegKey relies on GetHiveRegKey to
 * turn a hive name into a root key. TestGuardianRegistryAccess runs a fixed sequence of calls on
 * the shared guardianService: it checks for or creates the key, writes a random integer value,
 * reads that value back and compares it, then deletes the value.
 */
using System;
using System.ServiceProcess;
using IniParser;
using IniParser.Model;
using Microsoft.Win32;
using MomentumGuardianLib;
using System.ServiceModel;

namespace PelvoNo
{
    public partial class MomentumTools
    {
        /// <summary>
        /// Stops at the first missing field, because every later check is guarded by ret and none
        /// runs once ret is false. Every failure sets the same ValidationErrorMissingPatientDetails
        /// code, so the code does not say which field was missing. A text field counts as missing
        /// when it is null, empty, or exactly the text "null".
        /// </summary>
        public bool ValidatePatientStudyData(PatientStudyData thisPS, out ExportFailCode failCode)
        {
            bool ret = true;
            failCode = ExportFailCode.None;

            // Patient ID and patient name are checked in every case, whatever the settings.
            if (string.IsNullOrEmpty(thisPS.PatientID) || "null".Equals(thisPS.PatientID))
            {
                ret = false;
                failCode = ExportFailCode.ValidationErrorMissingPatientDetails;
            }

            if (ret)
            {
                if (string.IsNullOrEmpty(thisPS.PatientName) || "null".Equals(thisPS.PatientName))
                {
                    ret = false;
                    failCode = ExportFailCode.ValidationErrorMissingPatientDetails;
                }
            }
            // The marker is read from Fields even when an earlier check has already failed. A
            // value under that key that is not a string becomes null through the as cast, so it
            // counts as no marker.
            string strMissingInfo = string.Empty;
            if (thisPS.Fields != null)
            {
                if (thisPS.Fields.ContainsKey(MomentumConst.ADDITIONAL_DEMOGRAPHICS_MISSING))
                {
                    strMissingInfo = thisPS.Fields[MomentumConst.ADDITIONAL_DEMOGRAPHICS_MISSING] as string;
                }
            }
            if (ret)
            {
                // The birth date counts as missing when it equals DateTime.MinValue, the default
                // for an unset DateTime, or when the Fields marker is exactly "+dummy".
                if (thisPS.PatientBirthDate == DateTime.MinValue || "+dummy".Equals(strMissingInfo))
                {
                    ret = false;
                    failCode = ExportFailCode.ValidationErrorMissingPatientDetails;
                }
            }

            // While the assume-female setting is on, sex is never checked, even if
            // m_HL7RequirePatientSex is set.
            if (!m_HL7AssumeFemale)
            {
                if (ret && m_HL7RequirePatientSex)
                {
                    if (string.IsNullOrEmpty(thisPS.PatientSex) || "null".Equals(thisPS.PatientSex))
                    {
                        ret = false;
                        failCode = ExportFailCode.ValidationErrorMissingPatientDetails;
                    }
                }
            }

            // Each of the remaining four checks runs only when its setting is on. All failures
            // share one code, so reordering these checks would not change the result.
            if (ret && m_HL7RequireReferringPhysician)
            {
                if (string.IsNullOrEmpty(thisPS.ReferringPhysician) || "null".Equals(thisPS.ReferringPhysician))
                {
                    ret = false;
                    failCode = ExportFailCode.ValidationErrorMissingPatientDetails;
                }
            }

            if (ret && m_HL7RequirePerformingPhysician)
            {
                if (string.IsNullOrEmpty(thisPS.PerformingPhysician) || "null".Equals(thisPS.PerformingPhysician))
                {
                    ret = false;
                    failCode = ExportFailCode.ValidationErrorMissingPatientDetails;
                }
            }

            if (ret && m_HL7RequireAccessionNum)
            {
                if (string.IsNullOrEmpty(thisPS.AccessionNumber) || "null".Equals(thisPS.AccessionNumber))
                {
                    ret = false;
                    failCode = ExportFailCode.ValidationErrorMissingPatientDetails;
                }
            }

            if (ret && m_HL7RequireStudyDesc)
            {
                if (string.IsNullOrEmpty(thisPS.StudyDesc) || "null".Equals(thisPS.StudyDesc))
                {
                    ret = false;
                    failCode = ExportFailCode.ValidationErrorMissingPatientDetails;
                }
            }

            // On success failCode keeps the None value set at the start.
            return ret;
        }

        /// <summary>
        /// Compares the trimmed name exactly and case-sensitively against the five full hive names.
        /// For example, " HKEY_USERS " gives Registry.Users, while "HKLM" or "hkey_users" gives
        /// null. A null name throws from Trim.
        /// </summary>
        public static RegistryKey GetHiveRegKey(string strRegHive)
        {
            RegistryKey hive = null;
            string thisHive = strRegHive.Trim();
            if (thisHive.Equals("HKEY_LOCAL_MACHINE"))
            {
                hive = Registry.LocalMachine;
            }
            else if (thisHive.Equals("HKEY_CURRENT_USER"))
            {
                hive = Registry.CurrentUser;
            }
            else if (thisHive.Equals("HKEY_CLASSES_ROOT"))
            {
                hive = Registry.ClassesRoot;
            }
            else if (thisHive.Equals("HKEY_CURRENT_CONFIG"))
            {
                hive = Registry.CurrentConfig;
            }
            else if (thisHive.Equals("HKEY_USERS"))
            {
                hive = Registry.Users;
            }
            return hive;
        }

        /// <summary>
        /// Returns null for an unrecognised hive name, and OpenSubKey also returns null when the
        /// subkey does not exist, so callers must check for null in both cases. The key it returns
        /// belongs to the caller, who must dispose it.
        /// </summary>
        public static RegistryKey OpenRegKey(string strRegHive, string strRegKey, bool bWritable)
        {
            RegistryKey baseKey = GetHiveRegKey(strRegHive);

            if (baseKey == null)
            {
                return null;
            }

            return baseKey.OpenSubKey(strRegKey, bWritable);
        }

        /// <summary>
        /// Each step after the existence check runs only while testResult is still Success, so the
        /// first error usually decides the result. The cleanup delete is the exception: it runs
        /// whenever the write succeeded. Each catch adds the inner exception's message, logs the
        /// error, and maps UnauthorizedAccessException to AccessDenied and any other exception to
        /// Failure.
        /// </summary>
        public static GuardianTestResult TestGuardianRegistryAccess(string strRegHive, string strRegKey)
        {
            GuardianTestResult testResult = GuardianTestResult.Success;

            bool currentRegKeyWriteableState = false;
            bool desiredRegKeyWriteableState = false;

            // Next(1, 2000000) returns a value from 1 to 1,999,999 inclusive.
            int newRandomNum = new Random().Next(1, 2000000);

            // The value name carries this first random number, for example
            // ".../TalneVelGuardian-42". The value written later uses a fresh number.
            string strDesiredUri = string.Format("net.tcp://127.0.0.1:9008/MomentumGuardianService/TalneVelGuardian-{0}", newRandomNum);
            int thisRand;
            try
            {
                // The result of RegKeyExists decides whether a create attempt follows.
                currentRegKeyWriteableState = guardianService.Call(c => c.RegKeyExists(strRegHive, strRegKey));
            }
            catch (UnauthorizedAccessException e)
            {
                string strMessage = e.Message;
                if (e.InnerException != null)
                {
                    strMessage += ", Caused by:" + e.InnerException.Message;
                }
                testResult = GuardianTestResult.AccessDenied;
                Logging.Common.Log("TestGuardianRegistryAccess error", "检测保镖失败 " + strMessage);
            }
            catch (Exception e)
            {
                string strMessage = e.Message;
                if (e.InnerException != null)
                {
                    strMessage += ", Caused by:" + e.InnerException.Message;
                }
                testResult = GuardianTestResult.Failure;
                Logging.Common.Log("TestGuardianRegistryAccess error", "检测保镖失败 " + strMessage);
            }

            // This block is skipped if the existence check threw, because testResult is then no
            // longer Success.
            if (testResult == GuardianTestResult.Success && !currentRegKeyWriteableState)
            {
                try
                {
                    currentRegKeyWriteableState = guardianService.Call(c => c.RegCreateSubKey(strRegHive, strRegKey));
                }
                catch (UnauthorizedAccessException e)
                {
                    string strMessage = e.Message;
                    if (e.InnerException != null)
                    {
                        strMessage += ", Caused by:" + e.InnerException.Message;
                    }
                    testResult = GuardianTestResult.AccessDenied;
                    Logging.Common.Log("TestGuardianRegistryAccess error", "检测保镖失败 " + strMessage);
                }
                catch (Exception e)
                {
                    string strMessage = e.Message;
                    if (e.InnerException != null)
                    {
                        strMessage += ", Caused by:" + e.InnerException.Message;
                    }
                    testResult = GuardianTestResult.Failure;
                    Logging.Common.Log("TestGuardianRegistryAccess error", "检测保镖失败 " + strMessage);
                }

                // If the key is still absent, the method returns at once, and nothing has been
                // written that would need deleting. A create that returned false without throwing
                // leaves Success, which is turned into Failure here. AccessDenied or Failure from
                // a thrown exception is kept.
                if (!currentRegKeyWriteableState)
                {
                    if (testResult == GuardianTestResult.Success)
                    {
                        testResult = GuardianTestResult.Failure;
                    }
                    return testResult;
                }
            }

            // This second number is the value that is written and later compared. Setting thisRand
            // to -1 gives a value that Next can never return, so a read that did not happen can
            // never count as a match.
            newRandomNum = new Random().Next(1, 2000000);
            thisRand = -1;

            if (testResult == GuardianTestResult.Success)
            {
                try
                {
                    guardianService.Call(c => c.SetRegIntValue(strRegHive, strRegKey, strDesiredUri, newRandomNum));
                    // This flag is set only after the write call returns. It marks that the test
                    // value now exists and must be deleted.
                    desiredRegKeyWriteableState = true;
                }
                catch (UnauthorizedAccessException e)
                {
                    string strMessage = e.Message;
                    if (e.InnerException != null)
                    {
                        strMessage += ", Caused by:" + e.InnerException.Message;
                    }
                    testResult = GuardianTestResult.AccessDenied;
                    Logging.Common.Log("TestGuardianRegistryAccess error", "检测保镖失败 " + strMessage);
                }
                catch (Exception e)
                {
                    string strMessage = e.Message;
                    if (e.InnerException != null)
                    {
                        strMessage += ", Caused by:" + e.InnerException.Message;
                    }
                    testResult = GuardianTestResult.Failure;
                    Logging.Common.Log("TestGuardianRegistryAccess error", "检测保镖失败 " + strMessage);
                }
            }

            if (testResult == GuardianTestResult.Success)
            {
                try
                {
                    thisRand = guardianService.Call(c => c.GetRegIntValue(strRegHive, strRegKey, strDesiredUri));
                }
                catch (UnauthorizedAccessException e)
                {
                    string strMessage = e.Message;
                    if (e.InnerException != null)
                    {
                        strMessage += ", Caused by:" + e.InnerException.Message;
                    }
                    testResult = GuardianTestResult.AccessDenied;
                    Logging.Common.Log("TestGuardianRegistryAccess error", "检测保镖失败 " + strMessage);
                }
                catch (Exception e)
                {
                    string strMessage = e.Message;
                    if (e.InnerException != null)
                    {
                        strMessage += ", Caused by:" + e.InnerException.Message;
                    }
                    testResult = GuardianTestResult.Failure;
                    Logging.Common.Log("TestGuardianRegistryAccess error", "检测保镖失败 " + strMessage);
                }
            }

            if (testResult == GuardianTestResult.Success)
            {
                // For example, writing 51234 and reading back 51234 keeps Success. Reading back
                // any other number gives Failure.
                if (thisRand != newRandomNum)
                {
                    testResult = GuardianTestResult.Failure;
                }
            }

            // Cleanup runs even when the read or the comparison failed, so the test value is not
            // left in the key.
            if (desiredRegKeyWriteableState == true)
            {
                try
                {
                    guardianService.Call(c => c.RegDeleteValue(strRegHive, strRegKey, strDesiredUri));
                }
                catch (UnauthorizedAccessException e)
                {
                    string strMessage = e.Message;
                    if (e.InnerException != null)
                    {
                        strMessage += ", Caused by:" + e.InnerException.Message;
                    }
                    // AccessDenied here overrides any earlier result, including a Failure from the
                    // comparison.
                    testResult = GuardianTestResult.AccessDenied;
                    Logging.Common.Log("TestGuardianRegistryAccess error", "检测保镖失败 " + strMessage);
                }
                catch (Exception e)
                {
                    string strMessage = e.Message;
                    if (e.InnerException != null)
                    {
                        strMessage += ", Caused by:" + e.InnerException.Message;
                    }

                    // Other errors during the delete only downgrade Success to Failure. An earlier
                    // AccessDenied or Failure is kept.
                    if (testResult == GuardianTestResult.Success)
                    {
                        testResult = GuardianTestResult.Failure;
                    }
                    Logging.Common.Log("TestGuardianRegistryAccess error", "检测保镖失败 " + strMessage);
                }
            }
            return testResult;
        }
    }
}
