/*
 * Downloads every file with a given extension from one SFTP directory into a local staging folder,
 * then moves the staged files into a destination folder, renaming any that collide. Problems are
 * mostly recorded in one accumulating error string rather than thrown, so a run can partly
 * succeed. Each error is appended to that string, and the method-name prefix is added only once,
 * ahead of the first. The client logs its errors through an event handler, and a name check stops
 * server names from being used as local paths. A separate helper lists the local host's IPv4
 * addresses.
 */
using Renci.SshNet;
using Renci.SshNet.Sftp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security;
using PelvoNo.Logging;

namespace PelvoNo
{
    public partial class MomentumTools
    {
        #region Network and Security

        /// <summary>
        /// The extension is given without its dot and compared case-insensitively. The staging path
        /// is optional. When e is supplied, its Cancel flag stops the download loop between files.
        /// </summary>
        public static void DownloadFilesViaSFTP(SFTP_Params Params, out List<string> downloadedFiles,
                                                    out string strErrorMessage, string strLocalDestPath, string strLocalIntermediaryPath, string extensionToGet = "HL7",
                                                    string strServerPath = ".", bool bDeleteServerFilesOnceDownloaded = true, DoWorkEventArgs e = null)
        {
            // Both out values are set before any early return, so callers always get a usable list
            // and a message that is empty or describes the failure.
            downloadedFiles = new List<string>();
            strErrorMessage = String.Empty;
            // This prefix is added only when the message is still empty, so it appears once, in
            // front of the first error.
            string strBaseEx = "MomentumTools.DownloadFilesViaSFTP: ";
            string strFilePath = String.Empty, strFileName = String.Empty, strLocalDestinationFile = string.Empty;

            // A null or empty server path means the current remote directory.
            if (string.IsNullOrEmpty(strServerPath))
            {
                strServerPath = ".";
            }

            // The destination folder is never created here. The two messages tell an empty
            // argument apart from a folder that does not exist.
            if (string.IsNullOrEmpty(strLocalDestPath) || !Directory.Exists(strLocalDestPath))
            {
                if (string.IsNullOrEmpty(strErrorMessage))
                {
                    strErrorMessage = strBaseEx;
                }
                if (string.IsNullOrEmpty(strLocalDestPath))
                {
                    strErrorMessage = string.Concat(strErrorMessage, "The local destination path parameter needs to be supplied.   Empty String was provided. ", Environment.NewLine);
                    return;
                }
                strErrorMessage = string.Concat(strErrorMessage,
                    "The local destination path provided does not exist.    Unable to proceed with the download to a directory that is non-existant: ",
                    strLocalDestPath, Environment.NewLine);
                return;
            }

            // A staging path that does not exist is dropped rather than created, so the Downloads
            // default below is used instead.
            if (!string.IsNullOrEmpty(strLocalIntermediaryPath) && Directory.Exists(strLocalIntermediaryPath) == false)
            {
                strLocalIntermediaryPath = null;
            }

            //Load the connection information
            Stream PrivateKey = Params.PrivateKey;

            string strHost = Params.Host;
            string strUser = Params.User;
            SecureString secpass = null;
            int nPort = Params.Port;

            // Get the intermediary directory.   This is used
            //  when downloading the files.   We download, then move to final destination.
            if (string.IsNullOrEmpty(strLocalIntermediaryPath))
            {
                // For example, a destination of C:\In gives a staging folder of C:\In\Downloads.
                strLocalIntermediaryPath = Path.Combine(strLocalDestPath, "Downloads");
                if (!Directory.Exists(strLocalIntermediaryPath))
                {
                    try
                    {
                        DirectoryInfo info = Directory.CreateDirectory(strLocalIntermediaryPath);
                    }
                    catch (Exception createException)
                    {
                        if (string.IsNullOrEmpty(strErrorMessage))
                        {
                            strErrorMessage = strBaseEx;
                        }
                        strErrorMessage = string.Concat(strErrorMessage,
                                                        "There was a problem creating the 'Downloads' directory under the destination path: ",
                                                        strLocalIntermediaryPath, " - ",
                                                        createException.ToString(), Environment.NewLine);
                        // Returning here means no connection has been opened yet.
                        return;
                    }
                }
            }

            ConnectionInfo connectionInfo;
            // A private key stream takes precedence, and the password is only read when no key is
            // given.
            if (PrivateKey == null)
            {
                // The password is turned into a SecureString and back to plain text for the
                // authentication method. The finally block disposes the SecureString whether or
                // not that construction succeeds.
                secpass = ConvertToSecureString(Params.Pass);
                try
                {
                    PasswordAuthenticationMethod passwordAuthenticationMethod = new PasswordAuthenticationMethod(Params.User, ConvertToUnsecureString(secpass));
                    connectionInfo = new ConnectionInfo(strHost, nPort, strUser, passwordAuthenticationMethod);
                }
                finally
                {
                    if (secpass != null)
                    {
                        secpass.Dispose();
                    }
                }
            }
            else
            {
                // The key is read from the stream with no passphrase. This block is outside any
                // try, so an unreadable key throws to the caller.
                PrivateKeyFile privateKeyFile = new PrivateKeyFile(PrivateKey);
                PrivateKeyAuthenticationMethod privateKeyAuthenticationMethod = new PrivateKeyAuthenticationMethod(Params.User, privateKeyFile);
                connectionInfo = new ConnectionInfo(strHost, nPort, strUser, privateKeyAuthenticationMethod);
            }

            //connect to FTP site
            using (SftpClient client = new SftpClient(connectionInfo))
            {
                // The handler is attached before connecting so that errors raised by the client
                // during the session are logged.
                client.ErrorOccurred += LogSftpError;
                // Each SFTP operation may wait up to 15 minutes before it times out.
                client.OperationTimeout = TimeSpan.FromMinutes(15);
                // CanConnectSftp writes the message through its out parameter. On failure nothing
                // is moved, including files left in staging by earlier runs.
                if (!CanConnectSftp(client, Params, out strErrorMessage, "", ""))
                {
                    return;
                }

                //  Enumerate the files
                Stream ds = null;
                // A failure while changing directory or listing is recorded here. Execution still
                // continues to the disconnect and the local move step.
                try
                {
                    //  Open the FTP server directory.
                    client.ChangeDirectory(strServerPath);

                    SftpFile fi = null;

                    // The listing is taken after changing directory, so each entry name is
                    // relative to strServerPath and can be used directly to download and delete.
                    foreach (SftpFile fileEx in client.ListDirectory("."))
                    {
                        fi = fileEx;
                        // Cancellation is checked only before each entry, so a download already
                        // under way finishes.
                        if ((e != null) && (e.Cancel == true))
                        {
                            //  Exit the block, no need to finish the process
                            //  if the Cancel button is pressed.
                            break;
                        }

                        // For example, a server file a.hl7 with extensionToGet "HL7" compares
                        // ".HL7" with ".HL7" and matches.
                        if (Path.GetExtension(fi.Name).ToUpper() == ("." + extensionToGet).ToUpper())
                        {
                            // The server name is joined onto the local staging path. A name that
                            // is empty, is "." or "..", or contains invalid file-name characters
                            // is skipped with a message.
                            if (!IsPlainFileName(fi.Name))
                            {
                                if (string.IsNullOrEmpty(strErrorMessage))
                                {
                                    strErrorMessage = strBaseEx;
                                }
                                strErrorMessage = string.Concat(strErrorMessage,
                                                                "The server file name is not a plain file name and was skipped: ",
                                                                fi.Name, Environment.NewLine);
                                continue;
                            }
                            strFilePath = Path.Combine(strLocalIntermediaryPath, fi.Name);
                            try
                            {
                                // strFileName holds a description of the current step, not a file
                                // name, so the catch can report which step failed.
                                strFileName = "Creating the local file " + strFilePath;
                                // FileMode.Create overwrites any staged file that has the same
                                // name.
                                ds = new FileStream(strFilePath, FileMode.Create, FileAccess.Write,
                                                                                 FileShare.Write);
                                strFileName = "Downloading the file " + fi.Name;
                                client.DownloadFile(fi.Name, ds);
                                // The stream is closed and set to null before the delete, so the
                                // local copy is complete before the server copy is removed, and
                                // the finally block does not close it again.
                                ds.Close();
                                ds.Dispose();
                                ds = null;
                                // The delete is reached only after a successful download. If the
                                // download throws, the server file stays in place.
                                if (bDeleteServerFilesOnceDownloaded)
                                {
                                    strFileName = "Deleting the server file " + fi.Name;
                                    client.DeleteFile(fi.Name);
                                }
                            }
                            catch (Exception dlEx)
                            {
                                if (string.IsNullOrEmpty(strErrorMessage))
                                {
                                    strErrorMessage = strBaseEx;
                                }
                                // A failure on one file is recorded and the loop goes on to the
                                // next entry.
                                strErrorMessage = string.Concat(strErrorMessage, "There was a problem with the step: ",
                                                                strFileName, " - ", dlEx.ToString(),
                                                                Environment.NewLine);
                            }
                            finally
                            {
                                // This closes a stream that was still open when a create or
                                // download step threw.
                                if (ds != null)
                                {
                                    ds.Close();
                                    ds.Dispose();
                                }

                            }
                        }
                    }
                }
                catch (Exception listEx)
                {
                    if (string.IsNullOrEmpty(strErrorMessage))
                    {
                        strErrorMessage = strBaseEx;
                    }
                    strErrorMessage = string.Concat(strErrorMessage,
                                                    "There was a problem retrieving the listing of files to download: ",
                                                    listEx.ToString(), Environment.NewLine);
                }
                finally
                {
                    // This is a second guard for a stream still referenced when the listing loop
                    // ends by an exception.
                    if (ds != null)
                    {
                        ds.Close();
                        ds.Dispose();
                    }
                }

                //Close connection to FTP site
                if (client.IsConnected)
                {
                    try
                    {
                        // A failure to disconnect is recorded, but the move step below still runs.
                        client.Disconnect();
                    }
                    catch (Exception dEx)
                    {
                        if (string.IsNullOrEmpty(strErrorMessage))
                        {
                            strErrorMessage = strBaseEx;
                        }
                        strErrorMessage = string.Concat(strErrorMessage,
                                                        "There was a problem disconnecting from the SFTP site; exception returned: ",
                                                        dEx.ToString(), Environment.NewLine);
                    }
                }
            }

            // To here now, we have downloaded the files
            // Move the files to their destination here
            string[] files = Directory.GetFiles(strLocalIntermediaryPath,
                                                     "*." + extensionToGet, System.IO.SearchOption.TopDirectoryOnly);

            // The staging folder is scanned, not the list of names just downloaded. Any staged
            // file with the extension, including leftovers from earlier runs, is therefore moved.
            for (int i = 0; i < files.Length; i += 1)
            {
                string fileToMove = files[i];

                try
                {
                    // This is set before the new destination is computed, so an error reports the
                    // previous file's destination. On the first pass that destination is still
                    // empty.
                    strFileName = "Previously moved file: " + strLocalDestinationFile;
                    strLocalDestinationFile = Path.Combine(strLocalDestPath,
                                                                Path.GetFileName(fileToMove));
                    // The loop tries random suffixes until a free name is found. For example,
                    // report.hl7 may become report_Duplicate_12345.hl7, and the extension is
                    // always the lower-cased extensionToGet.
                    while (File.Exists(strLocalDestinationFile))
                    {
                        strLocalDestinationFile = Path.Combine(strLocalDestPath, Path.GetFileNameWithoutExtension(fileToMove) + "_Duplicate_" +
                                                                    StaticRandomGenerator.Next().ToString() + "." + extensionToGet.ToLower());
                    }
                    File.Move(fileToMove, strLocalDestinationFile);
                    // Only successful moves are listed, each under its final and possibly renamed
                    // path. A failed move leaves the file in staging, where a later call picks it
                    // up.
                    downloadedFiles.Add(strLocalDestinationFile);
                }
                catch (Exception mvEx)
                {
                    if (string.IsNullOrEmpty(strErrorMessage))
                    {
                        strErrorMessage = strBaseEx;
                    }
                    strErrorMessage = string.Concat(strErrorMessage, "There was a problem with the step: ",
                                                    strFileName, " - ", mvEx.ToString(),
                                                    Environment.NewLine);
                }
            }
        }
        /// <summary>
        /// Returns true only for a non-empty name that is not "." or "..". The name must also
        /// contain none of the platform's invalid file-name characters, which include '/', so names
        /// that carry a path fail.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrEmpty(name) && name != "." && name != ".."
                   && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// The log message adds the exception text and its inner exception's text when present.
        /// With no exception it is just "Error occurred".
        /// </summary>
        private static void LogSftpError(object sender, Renci.SshNet.Common.ExceptionEventArgs e)
        {
            string message = "Error occurred";
            if (e.Exception != null)
            {
                message = string.Concat(message, " - " + e.Exception.ToString());
                if (e.Exception.InnerException != null) { message = string.Concat(message, " - " + e.Exception.InnerException.ToString()); }
            }
            Common.Log(LogLevel.Error, message, message, e.Exception);
        }

        /// <summary>
        /// Resolves the local host name through DNS and keeps only InterNetwork (IPv4) addresses as
        /// strings. The result is an empty array when there are none, and DNS exceptions propagate
        /// to the caller.
        /// </summary>
        public static string[] GetIPAddrs()
        {
            List<String> InterfaceArr = new List<string>();
            // Only return the IPV4 addresses for devices on the network
            IPAddress[] AddrArr = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
            //Get only the IPV4 addresses; any others are invalid
            for (int i = 0; i < AddrArr.Length; i += 1)
            {
                IPAddress addrObj = AddrArr[i];
                //See that this address is an IPV4 address and okay
                if (addrObj.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                { InterfaceArr.Add(addrObj.ToString()); }
            }
            return InterfaceArr.ToArray();
        }

        #endregion
    }
}
