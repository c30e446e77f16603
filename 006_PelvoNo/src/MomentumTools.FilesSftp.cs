/*
 * Three independent static helpers with no shared state. The first flattens rectangles into one
 * string joined by a "</RECTS>" marker. The second reports whether a file can be opened
 * exclusively. The third connects an SftpClient and optionally checks a remote directory,
 * reporting any failure through an out message. The caller supplies and keeps the client, which
 * remains connected after a successful check or a failed directory check.
 */
#region Using statements
using Dicom;
using Ionic.Zip;
using Microsoft.Win32;
using Newtonsoft.Json;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security;
using System.ServiceModel;
using System.ServiceProcess;
using System.Web;
using System.Web.Script.Serialization;
#endregion Using statements

namespace PelvoNo
{
    public partial class MomentumTools
    {
        /// <summary>
        /// Writes each rectangle as Top, Left, Width, Height, with "&lt;/RECTS&gt;" between every
        /// value and between rectangles. For example, Rectangle(1,2,3,4) and Rectangle(5,6,7,8)
        /// give
        /// "2&lt;/RECTS&gt;1&lt;/RECTS&gt;3&lt;/RECTS&gt;4&lt;/RECTS&gt;6&lt;/RECTS&gt;5&lt;/RECTS&gt;7&lt;/RECTS&gt;8".
        /// An empty array gives an empty string.
        /// </summary>
        public static string EncodeRectsForTemplate(Rectangle[] rects)
        {
            string rectsAsXml = string.Empty;
            for (int j = 0; j < rects.Count(); j++)
            {
                string[] tmp = new string[]
                {
                        rectsAsXml,
                        rects[j].Top.ToString(),
                        @"</RECTS>",
                        rects[j].Left.ToString(),
                        @"</RECTS>",
                        rects[j].Width.ToString(),
                        @"</RECTS>",
                        rects[j].Height.ToString()
                };

                rectsAsXml = string.Join(string.Empty, tmp);

                // The separator goes only between rectangles, so the result never ends with
                // "</RECTS>".
                if (j < rects.Count() - 1)
                {
                    rectsAsXml = string.Concat(rectsAsXml, @"</RECTS>");
                }
            }

            return rectsAsXml;
        }

        /// <summary>
        /// Returns true only when opening the file throws an IOException. Any other exception type
        /// escapes to the caller.
        /// </summary>
        public static bool IsFileLocked(FileInfo path)
        {
            bool isLocked = false;
            FileStream stream = null;

            try
            {
                // OpenOrCreate creates the file if it is missing, so a missing path reports false
                // and leaves an empty file behind. FileShare.None makes the open fail while any
                // other handle holds the file.
                stream = path.Open(FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                isLocked = true;
            }
            finally
            {
                // The stream is closed right away, because the open only served as a probe.
                if (stream != null)
                {
                    stream.Close();
                }
            }

            return isLocked;
        }

        /// <summary>
        /// Returns false with err_msg set when the connection or the directory change fails, and
        /// true with an empty err_msg otherwise. A successful call leaves the client's working
        /// directory changed.
        /// </summary>
        private static bool CanConnectSftp(SftpClient client, SFTP_Params setup, out string err_msg, string source_path = "", string target_path = "")
        {
            bool return_value = false;
            err_msg = string.Empty;
            string Momentum_name = Assembly.GetExecutingAssembly().GetName().Name;

            try
            {
                /// test connection
                client.Connect();
            }
            catch (Exception e)
            {
                // A failed name lookup is reported as an invalid server address. Every other
                // failure includes the exception text. Both messages begin with the assembly name.
                if (e.Message.Contains("Name or service not known"))
                {
                    err_msg = string.Concat(new string[] {
                            Momentum_name,
                            @" : SFTP connection timed out." + Environment.NewLine + @"*** Cause is : " + Environment.NewLine + @"invalid server address: ",
                            setup.Host,
                            ":",
                            setup.Port.ToString() });
                }
                else
                {
                    err_msg = string.Concat(new string[] {
                            Momentum_name,
                            @" : SFTP connection timed out." + Environment.NewLine + @"*** Cause is : " + Environment.NewLine + @"cannot connect : ",
                            setup.Host,
                            @":",
                            setup.Port.ToString(),
                            @". ",
                            e.Message });
                }

                return return_value;
            }

            // The directory is checked only when source_path is given. A target_path passed
            // without a source_path is ignored.
            if (!string.IsNullOrEmpty(source_path))
            {
                try
                {
                    // When both paths are given, only target_path is checked.
                    if (!string.IsNullOrEmpty(target_path))
                    {
                        client.ChangeDirectory(target_path);
                    }
                    else
                    {
                        client.ChangeDirectory(source_path);
                    }
                }
                catch (Exception e)
                {
                    if (!string.IsNullOrEmpty(target_path))
                    {
                        err_msg = string.Concat(new string[] {
                                Momentum_name, @" : SFTP connection timed out." + Environment.NewLine + @"*** Cause is : " + Environment.NewLine + @"target path is not valid: ",
                                target_path, @". ", e.Message });
                    }
                    else
                    {
                        err_msg = string.Concat(new string[] {
                                Momentum_name, @" : SFTP connection timed out." + Environment.NewLine + @"*** Cause is : " + Environment.NewLine + @"source path is not valid: ",
                                source_path, @". ", e.Message });
                    }
                    return return_value;
                }
            }

            return true;
        }
    }
}
