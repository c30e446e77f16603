/*
 * Each public operation (reading or changing a Windows service property through WMI, or touching,
 * moving or copying a file) first calls CreateGuardianWrapper and forwards the request through
 * guardianService. Only if either step throws does it log the failure and run the matching Local
 * method in this process. A value the remote side returns, even false, empty or a nonzero code, is
 * passed back as is. The Local methods use WMI Win32_Service objects under root\cimv2 on the named
 * host, or System.IO calls on the path. They catch their own exceptions, log them and report
 * failure through the return value instead of throwing.
 */
using System;
using System.IO;
using System.Management;

namespace PelvoNo
{
    public partial class MomentumTools
    {
        static public String GetServiceProperty(String hostname, String serviceName, String propName)
        {
            var _execMethodReturn = string.Empty;

            var bSuccess = true;

            try
            {
                CreateGuardianWrapper();
                _execMethodReturn = guardianService.Call<string>(client => client.GetServiceProperty(hostname, serviceName, propName));
            }
            catch (Exception ex)
            {
                bSuccess = false;
                var tbMsg = StringHelpers.CreateMultiPartString("Inbound GetServiceProperty() Failure", StringHelpers.GetExceptionDetailsString(ex));
                Logging.Log.Error(Logging.LogLevel.Error, tbMsg, tbMsg);
            }

            // The flag separates a returned value from a thrown failure, so an empty string from
            // the remote side is still returned rather than retried locally.
            if (bSuccess)
            {
                return _execMethodReturn;
            }

            return GetServicePropertyLocal(hostname, serviceName, propName);
        }

        static public String GetServicePropertyLocal(String hostname, String serviceName, String propName)
        {
            String strReturn = String.Empty;

            // The path is built by concatenation with serviceName inside single quotes. For
            // example, host "srv1" and service "Spooler" give scope \\srv1\root\cimv2 and path
            // Win32_Service.Name='Spooler'.
            using (var objService = new ManagementObject(@"\\" + hostname + @"\root\cimv2",
                                                     "Win32_Service" + ".Name='" + serviceName + "'",
                                                     null))
            {

                if (null == objService)
                {
                    return strReturn;
                }

                try
                {
                    // ManagementObject fetches the instance on first property access, so an
                    // unreachable host or unknown service throws here and is logged, leaving the
                    // empty string. A property whose value is null also throws at ToString and
                    // ends the same way.
                    strReturn = objService[propName].ToString();
                }
                catch (Exception ex)
                {
                    var tbMsg = StringHelpers.CreateMultiPartString("GetServicePropertyLocal Failure", StringHelpers.GetExceptionDetailsString(ex));
                    Logging.Log.Error(Logging.LogLevel.Error, tbMsg, tbMsg);
                }
            }

            return strReturn;
        }

        static public int ChangeServiceProperty(String hostname,
            String serviceName,
            String strMethodName,
            String propName,
            String propValue)
        {
            var intResult = -99;

            var bSuccess = true;

            try
            {
                CreateGuardianWrapper();
                intResult = guardianService.Call<int>(client => client.ChangeServiceProperty(hostname, serviceName, strMethodName, propName, propValue));
            }
            catch (Exception ex)
            {
                bSuccess = false;
                var tbMsg = StringHelpers.CreateMultiPartString("Inbound ChangeServiceProperty() Failure", StringHelpers.GetExceptionDetailsString(ex));
                Logging.Log.Error(Logging.LogLevel.Error, tbMsg, tbMsg);
            }

            if (bSuccess)
            {
                return intResult;
            }

            return ChangeServicePropertyLocal(hostname, serviceName, strMethodName, propName, propValue);
        }
        
        /// <summary>
        /// The WMI method is invoked only when the current value differs from propValue, and its
        /// ReturnValue becomes the result.
        /// </summary>
        static public int ChangeServicePropertyLocal(String hostname,
            String serviceName,
            String strMethodName,
            String propName,
            String propValue)
        {

            // The result stays 0 when the current value already equals propValue, and also when
            // the read, parameter lookup or invoke throws.
            var intResult = 0; // WMI's Success

            using (var objService = new ManagementObject(@"\\" + hostname + @"\root\cimv2",
                                                     "Win32_Service" + ".Name='" + serviceName + "'",
                                                     null))
            {

                if (null == objService)
                {
                    return intResult;
                }

                //For speed, we will test to see if the value is already on. 
                //Some vendor's fail when they are set to the same value as the current,
                //So this prevents this known issue.
                try
                {
                    // Both sides are trimmed before comparing, so a current "Auto" and a requested
                    // " Auto " count as equal and no method is invoked. A null propValue throws at
                    // Trim and is caught below.
                    if (objService[propName].ToString().Trim() != (propValue.Trim()))
                    {
                 
                        // propName serves both as the property to read and as the in-parameter
                        // name to set. It only works where the two match, as with the StartMode
                        // property and the StartMode parameter of ChangeStartMode.
                        ManagementBaseObject invokeParams = objService.GetMethodParameters(strMethodName);
                        invokeParams[propName] = propValue;

                        // The out-parameters' ReturnValue is converted to int. 0 is success and
                        // any other number is the WMI error code passed back to the caller.
                        intResult = Convert.ToInt32(objService.InvokeMethod(strMethodName, invokeParams, null)["ReturnValue"]);

                    }
                }
                catch (Exception ex)
                {
                    var tbMsg = StringHelpers.CreateMultiPartString("ChangeServicePropertyLocal Failure", StringHelpers.GetExceptionDetailsString(ex));

                    Logging.Log.Error(Logging.LogLevel.Error, tbMsg, tbMsg);
                }

            }

            return intResult;
        }

        static public bool TouchFile(String strFile)
        {
            bool bResult = false;

            var bSuccess = true;

            try
            {
                CreateGuardianWrapper();
                bResult = guardianService.Call<bool>(client => client.TouchFile(strFile));
            }
            catch (Exception ex)
            {
                bSuccess = false;
                var tbMsg = StringHelpers.CreateMultiPartString("TouchFile() Failure: " + strFile, StringHelpers.GetExceptionDetailsString(ex));
                Logging.Log.Error(Logging.LogLevel.Error, tbMsg, tbMsg);
            }

            if (bSuccess)
            {
                return bResult;
            }

            return TouchFileLocal(strFile);
        }

        /// <summary>
        /// The result is true unless opening the file, setting its length, closing it or setting
        /// its time throws.
        /// </summary>
        static public bool TouchFileLocal(String strFile)
        {
            bool bResult = true;

            try
            {
                // OpenOrCreate creates an empty file when none exists. FileShare.ReadWrite lets
                // the open succeed while other handles with read or write access are held.
                FileStream f = File.Open(strFile,FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);

                // Setting the length to its current value leaves the content unchanged.
                f.SetLength(f.Length);
                // The handle is closed before the timestamp is set, so the file is no longer held
                // open by this stream when its time changes.
                f.Close();
                File.SetLastWriteTimeUtc(strFile, DateTime.Now);
            }
            catch(Exception ex)
            {
                bResult = false;
                var tbMsg = StringHelpers.CreateMultiPartString("Unable to TouchFile: " + strFile, StringHelpers.GetExceptionDetailsString(ex));
                Logging.Log.Error(Logging.LogLevel.Error, tbMsg, tbMsg);                
            }

            return bResult;
        }

        static public bool MoveFile(String sourceFile, String destFile)
        {
            var bResult = false;

            var bSuccess = true;

            try
            {
                CreateGuardianWrapper();
                bResult = guardianService.Call<bool>(client => client.MoveFile(sourceFile, destFile));
            }
            catch (Exception ex)
            {
                bSuccess = false;
                var tbMsg = StringHelpers.CreateMultiPartString("Inbound MoveFile() Failure", StringHelpers.GetExceptionDetailsString(ex));
                Logging.Log.Error(Logging.LogLevel.Error, tbMsg, tbMsg);
            }

            if (bSuccess)
            {
                return bResult;
            }

            return MoveFileLocal(sourceFile, destFile);
        }

        /// <summary>
        /// The move is done as a copy followed by a delete, not as a rename.
        /// </summary>
        static public bool MoveFileLocal(String sourceFile, String destFile)
        {
            var bResult = true;

            try
            {
                // File.Copy here does not overwrite, so an existing destination throws before
                // anything is deleted and the source stays in place.
                File.Copy(sourceFile, destFile);
                // If this delete throws after a successful copy, both files remain and the method
                // still returns false.
                File.Delete(sourceFile);
            }
            catch (Exception ex)
            {
                bResult = false;
                var errMsg = StringHelpers.CreateMultiPartString("Unable to copy/delete: " + sourceFile + " -> " + destFile, StringHelpers.GetExceptionDetailsString(ex));
                Logging.Log.Error(Logging.LogLevel.Error, errMsg, errMsg);
            }

            return bResult;
        }

        /// <summary>
        /// bOverwrite defaults to true and is forwarded unchanged to the remote call and to the
        /// local fallback.
        /// </summary>
        static public bool CopyFile(String sourceFile, String destFile, bool bOverwrite=true)
        {
            var bResult = false;

            var bSuccess = true;

            try
            {
                CreateGuardianWrapper();
                bResult = guardianService.Call<bool>(client => client.CopyFile(sourceFile, destFile, bOverwrite));
            }
            catch (Exception ex)
            {
                bSuccess = false;
                var tbMsg = StringHelpers.CreateMultiPartString("Inbound CopyFile() Failure", StringHelpers.GetExceptionDetailsString(ex));
                Logging.Log.Error(Logging.LogLevel.Error, tbMsg, tbMsg);
            }

            if (bSuccess)
            {
                return bResult;
            }

            return CopyFileLocal(sourceFile, destFile, bOverwrite);
        }

        static public bool CopyFileLocal(String sourceFile, String destFile, bool bOverwrite=true)
        {
            var bResult = true;

            try
            {
                // With bOverwrite true an existing destination is replaced. With false it throws,
                // which is logged and yields false.
                File.Copy(sourceFile, destFile, bOverwrite);
            }
            catch (Exception ex)
            {
                bResult = false;
                var errMsg = StringHelpers.CreateMultiPartString("Unable to copy: " + sourceFile + " -> " + destFile, StringHelpers.GetExceptionDetailsString(ex));
                Logging.Log.Error(Logging.LogLevel.Error, errMsg, errMsg);
            }

            return bResult;
        } 
    }
}
