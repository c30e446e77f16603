/*
 * Reads and creates Windows registry entries by first asking the guardian service through the
 * shared guardianService wrapper, and falling back to in-process access when that call throws.
 * Every public wrapper calls CreateGuardianWrapper just before guardianService.Call. On any
 * exception it writes the message, plus any inner message, to the event log and then takes a
 * fallback path. The existence checks and subkey creation fall back to a new GuardianWCFService
 * object. The typed getters open the key with OpenRegKey and pass it to the matching Local method,
 * which does the conversion and default handling; callers that already hold an open RegistryKey
 * can also use those Local methods directly.
 */
using Microsoft.Win32;
using MomentumGuardianLib;
using System;
using System.Diagnostics;

namespace PelvoNo
{
    public partial class MomentumTools
    {
        public static bool RegKeyExists(string strRegHive, string strRegKey)
        {
            bool bRetVal = false;
            // bThrow stays true only while the service call succeeds; the catch clears it, and
            // that selects the fallback below.
            bool bThrow = true;

            try
            {
                CreateGuardianWrapper();
                bRetVal = guardianService.Call(c => c.RegKeyExists(strRegHive, strRegKey));
            }
            catch (Exception ex)
            {
                string strException = ex.Message;
                // sAppMessageCaption joins the outer and inner messages, so a wrapped fault shows
                // both texts in one event log entry.
                if (ex.InnerException != null) strException += sAppMessageCaption + ex.InnerException.Message;
                bThrow = false;
                EventLog.WriteEntry("Guardian SVC Error", sAppMessageCaption + strException);
            }

            if (bThrow) return bRetVal;
            else
            {
                // The same check runs in-process on a fresh GuardianWCFService object, so the
                // caller still gets an answer when the service can't be reached; an exception
                // thrown here is not caught.
                return new GuardianWCFService().RegKeyExists(strRegHive, strRegKey);
            }
        }

        public static bool RegValueExists(
            string strRegHive,
            string strRegKey,
            string strRegValName)
        {
            bool bRetVal = false;
            bool bThrow = true;

            try
            {
                CreateGuardianWrapper();
                bRetVal = guardianService.Call(c => c.RegValueExists(strRegHive, strRegKey, strRegValName));
            }
            catch (Exception ex)
            {
                string strException = ex.Message;
                if (ex.InnerException != null) strException += sAppMessageCaption + ex.InnerException.Message;
                bThrow = false;
                EventLog.WriteEntry("Guardian SVC Error", sAppMessageCaption + strException);
            }

            if (bThrow) return bRetVal;
            else
            {
                // This is the same in-process fallback as in RegKeyExists; any exception it throws
                // reaches the caller.
                return new GuardianWCFService().RegValueExists(strRegHive, strRegKey, strRegValName);
            }
        }

        public static void GetRegStringValue(
            string strRegHive,
            string strRegKey,
            string strRegValName,
            out string strOutput,
            string strDefault = "",
            bool bDefaultIfEmpty = true)
        {
            // The output starts empty. If the service call fails and OpenRegKey then returns null,
            // the caller receives this empty string, not strDefault.
            strOutput = string.Empty;
            bool bThrow = true;

            try
            {
                CreateGuardianWrapper();
                strOutput = guardianService.Call(c => c.GetRegStringValue(strRegHive, strRegKey, strRegValName, strDefault, bDefaultIfEmpty));
            }
            catch (Exception ex)
            {
                string strException = ex.Message;
                if (ex.InnerException != null) strException += sAppMessageCaption + ex.InnerException.Message;
                bThrow = false;
                EventLog.WriteEntry("Guardian SVC Error", sAppMessageCaption + strException);
            }

            if (!bThrow)
            {
                // The fallback reads only when OpenRegKey returns a key, and it disposes that key
                // after the read.
                RegistryKey oSubKey = OpenRegKey(strRegHive, strRegKey, false);
                if (oSubKey != null)
                {
                    GetRegStringValueLocal(oSubKey, strRegValName, out strOutput, strDefault, bDefaultIfEmpty);
                    if (oSubKey != null) oSubKey.Dispose();
                }
            }
        }

        /// <summary>
        /// Turns a raw registry value into a string. A missing value or a null key gives
        /// strDefault. A non-empty value gives its text. An empty value gives strDefault when
        /// bDefaultIfEmpty is set, and an empty string otherwise. For example, with strDefault "x",
        /// an empty value returns "x", or "" if bDefaultIfEmpty is false.
        /// </summary>
        public static void GetRegStringValueLocal(
            RegistryKey regKey,
            string strRegValName,
            out string strOutput,
            string strDefault = "",
            bool bDefaultIfEmpty = true)
        {
            object oVal = null;
            if (regKey != null) oVal = regKey.GetValue(strRegValName);
            if (oVal == null)
            {
                strOutput = strDefault;
                return;
            }
            try
            {
                // ToString turns a DWORD such as 5 into "5"; a multi-string value yields the
                // array's type name rather than its items.
                string strVal = oVal.ToString();
                if (!string.IsNullOrEmpty(strVal)) strOutput = strVal;
                else if (bDefaultIfEmpty) strOutput = strDefault;
                else strOutput = string.Empty;
            }
            catch
            {
                strOutput = strDefault;
            }
        }

        public static void GetRegMultiStringValue(
            string strRegHive,
            string strRegKey,
            string strRegValName,
            out string[] saOutput)
        {
            // Null means no data. It is also the result when both the service call and OpenRegKey
            // fail.
            saOutput = null;
            bool bThrow = true;

            try
            {
                CreateGuardianWrapper();
                saOutput = guardianService.Call(c => c.GetRegMultiStringValue(strRegHive, strRegKey, strRegValName));
            }
            catch (Exception ex)
            {
                string strException = ex.Message;
                if (ex.InnerException != null) strException += sAppMessageCaption + ex.InnerException.Message;
                bThrow = false;
                EventLog.WriteEntry("Guardian SVC Error", sAppMessageCaption + strException);
            }

            if (!bThrow)
            {
                RegistryKey oSubKey = OpenRegKey(strRegHive, strRegKey, false);
                if (oSubKey != null)
                {
                    GetRegMultiStringValueLocal(oSubKey, strRegValName, out saOutput);
                    if (oSubKey != null) oSubKey.Dispose();
                }
            }
        }

        /// <summary>
        /// Yields the value as a string array only when it is stored that way; a missing value, a
        /// null key, or a value of any other type yields null.
        /// </summary>
        public static void GetRegMultiStringValueLocal(RegistryKey regKey, string strRegValName, out string[] saOutput)
        {
            object oVal = null;
            if (regKey != null) oVal = regKey.GetValue(strRegValName);
            if (oVal == null)
            {
                saOutput = null;
                return;
            }
            try
            {
                // A plain string or a number stored under this name fails the cast, and the catch
                // turns that into null.
                saOutput = (string[])oVal;
            }
            catch
            {
                saOutput = null;
            }
        }

        public static void GetRegIntValue(
            string strRegHive,
            string strRegKey,
            string strRegValName,
            out int iOutput,
            int iDefaultVal = -1)
        {
            // Set first so that a failed service call followed by a key that can't be opened still
            // returns the caller's default.
            iOutput = iDefaultVal;
            bool bThrow = true;

            try
            {
                CreateGuardianWrapper();
                iOutput = guardianService.Call(c => c.GetRegIntValue(strRegHive, strRegKey, strRegValName, iDefaultVal));
            }
            catch (Exception ex)
            {
                string strException = ex.Message;
                if (ex.InnerException != null) strException += sAppMessageCaption + ex.InnerException.Message;
                bThrow = false;
                EventLog.WriteEntry("Guardian SVC Error", sAppMessageCaption + strException);
            }

            if (!bThrow)
            {
                RegistryKey oSubKey = OpenRegKey(strRegHive, strRegKey, false);
                if (oSubKey != null)
                {
                    GetRegIntValueLocal(oSubKey, strRegValName, out iOutput, iDefaultVal);
                    if (oSubKey != null) oSubKey.Dispose();
                }
            }
        }

        /// <summary>
        /// A missing value or a null key gives iDefaultVal. A value that can't be converted gives
        /// -1, whatever default was passed.
        /// </summary>
        public static void GetRegIntValueLocal(
            RegistryKey regKey,
            string strRegValName,
            out int iOutput,
            int iDefaultVal = -1)
        {
            object oVal = null;
            if (regKey != null) oVal = regKey.GetValue(strRegValName);
            if (oVal == null)
            {
                iOutput = iDefaultVal;
                return;
            }
            try
            {
                // Convert.ToInt32 accepts a DWORD directly and parses numeric text, so "42" gives
                // 42. Binary data, non-numeric text, or a QWORD above int range throws, and the
                // catch turns that into -1.
                iOutput = Convert.ToInt32(oVal);
            }
            catch
            {
                iOutput = -1;
            }
        }

        public static void GetRegLongValue(
            string strRegHive,
            string strRegKey,
            string strRegValName,
            out long lOutput,
            int lDefaultVal = -1)
        {
            // The default parameter is an int here and is widened to long, both for this initial
            // value and for the Local call below.
            lOutput = lDefaultVal;
            bool bThrow = true;

            try
            {
                CreateGuardianWrapper();
                lOutput = guardianService.Call(c => c.GetRegLongValue(strRegHive, strRegKey, strRegValName, lDefaultVal));
            }
            catch (Exception ex)
            {
                string strException = ex.Message;
                if (ex.InnerException != null) strException += sAppMessageCaption + ex.InnerException.Message;
                bThrow = false;
                EventLog.WriteEntry("Guardian SVC Error", sAppMessageCaption + strException);
            }

            if (!bThrow)
            {
                RegistryKey oSubKey = OpenRegKey(strRegHive, strRegKey, false);
                if (oSubKey != null)
                {
                    GetRegLongValueLocal(oSubKey, strRegValName, out lOutput, lDefaultVal);
                    if (oSubKey != null) oSubKey.Dispose();
                }
            }
        }

        /// <summary>
        /// Works like GetRegIntValueLocal with 64-bit range: a missing value gives lDefaultVal, and
        /// a value that can't be converted gives -1.
        /// </summary>
        public static void GetRegLongValueLocal(
            RegistryKey regKey,
            string strRegValName,
            out long lOutput,
            long lDefaultVal = -1)
        {
            object oVal = null;
            if (regKey != null) oVal = regKey.GetValue(strRegValName);
            if (oVal == null)
            {
                lOutput = lDefaultVal;
                return;
            }
            try
            {
                // A QWORD is read whole, and numeric text is parsed; the catch maps non-numeric
                // text or binary data to -1.
                lOutput = Convert.ToInt64(oVal);
            }
            catch
            {
                lOutput = -1;
            }
        }

        public static void GetRegBoolValue(
            string strRegHive,
            string strRegKey,
            string strRegValName,
            out bool bOutput,
            bool bDefaultToTrue = false)
        {
            // bDefaultToTrue is the value returned whenever nothing usable is read.
            bOutput = bDefaultToTrue;
            bool bThrow = true;

            try
            {
                CreateGuardianWrapper();
                bOutput = guardianService.Call(c => c.GetRegBoolValue(strRegHive, strRegKey, strRegValName, bDefaultToTrue));
            }
            catch (Exception ex)
            {
                string strException = ex.Message;
                if (ex.InnerException != null) strException += sAppMessageCaption + ex.InnerException.Message;
                bThrow = false;
                EventLog.WriteEntry("Guardian SVC Error", sAppMessageCaption + strException);
            }

            if (!bThrow)
            {
                RegistryKey oSubKey = OpenRegKey(strRegHive, strRegKey, false);
                if (oSubKey != null)
                {
                    GetRegBoolValueLocal(oSubKey, strRegValName, out bOutput, bDefaultToTrue);
                    if (oSubKey != null) oSubKey.Dispose();
                }
            }
        }

        /// <summary>
        /// Unlike the integer readers, both the missing-value case and the conversion-failure case
        /// return bDefaultToTrue.
        /// </summary>
        public static void GetRegBoolValueLocal(
            RegistryKey regKey,
                        string strRegValName,
            out bool bOutput,
            bool bDefaultToTrue = false)
        {
            object oVal = null;
            if (regKey != null) oVal = regKey.GetValue(strRegValName);
            if (oVal == null)
            {
                bOutput = bDefaultToTrue;
                return;
            }
            try
            {
                // Convert.ToBoolean makes a DWORD true when it is nonzero, so 0 gives false and 2
                // gives true. It parses the text "true" or "false" regardless of case. Text such
                // as "1" or "yes" throws, and the catch falls back to bDefaultToTrue.
                bOutput = Convert.ToBoolean(oVal);
            }
            catch
            {
                bOutput = bDefaultToTrue;
            }
        }

        /// <summary>
        /// Returns the service's result when the call succeeds. After a failed call, it creates the
        /// key in-process only when IsServiceRunningLocal reports that the service named by
        /// Constants.Globals.conGuardianServiceName is not running.
        /// </summary>
        public static bool RegCreateSubKey(string strRegHive, string strRegKey)
        {
            bool bRetVal = false;
            bool bThrow = true;

            try
            {
                CreateGuardianWrapper();
                bRetVal = guardianService.Call(c => c.RegCreateSubKey(strRegHive, strRegKey));
            }
            catch (Exception ex)
            {
                string strException = ex.Message;
                if (ex.InnerException != null) strException += sAppMessageCaption + ex.InnerException.Message;
                bThrow = false;
                EventLog.WriteEntry("Guardian SVC Error", sAppMessageCaption + strException);
            }

            // If the service call failed while the service is reported as running, no local
            // attempt is made and the result is false.
            if (bThrow) return bRetVal;
            else if (!bThrow && !IsServiceRunningLocal(Constants.Globals.conGuardianServiceName, out _))
            {
                // The in-process GuardianWCFService does the creation here, and any exception it
                // throws reaches the caller.
                return new GuardianWCFService().RegCreateSubKey(strRegHive, strRegKey);
            }
            else return false;
        }
    }
}
