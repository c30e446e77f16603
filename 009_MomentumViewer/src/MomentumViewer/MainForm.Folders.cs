/*
 * Creates the folders the viewer writes to: an application data folder, a cache folder inside it,
 * and a log folder. Each path is a base path from a singleton holder joined with a name read from
 * the string table. Each method returns the folder path. If creating the folder throws, it logs
 * the error, shows it in a message box and returns an empty string, so callers check for empty
 * before using the path. The cache method calls the application data method first, so one call
 * creates both folders.
 */
using PelvoNo.Logging;
using Singletons;
using System;
using System.IO;
using System.Windows.Forms;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        private string CreateAppDataFolder()
        {
            var appDataFolderPath = Path.Combine(SingletonHolder007.GetValue(), StringTable.ReadString(38901));
            if (!string.IsNullOrEmpty(appDataFolderPath))
            {
                try
                {
                    // CreateDirectory does nothing when the folder already exists, so calling this
                    // again at any time is harmless.
                    Directory.CreateDirectory(appDataFolderPath);
                }
                catch (Exception ex)
                {
                    var message = String.Concat(StringTable.ReadString(56088), appDataFolderPath, StringTable.ReadString(13295), ExceptionMessageFormatter.GetText(ex));
                    log.Error(message);
                    MessageBox.Show(message);
                    // An empty result tells the caller that creation failed, in place of a thrown
                    // exception.
                    appDataFolderPath = string.Empty;
                }
            }

            return appDataFolderPath;
        }

        private string CreateCacheSubfolder()
        {
            var appDataFolderPath = this.CreateAppDataFolder();
            var cacheFolderPath = Path.Combine(appDataFolderPath, StringTable.ReadString(56157));
            // Creation is only tried when the parent folder was made, because a parent failure has
            // already been logged and shown.
            if (!string.IsNullOrEmpty(appDataFolderPath))
            {
                if (!string.IsNullOrEmpty(cacheFolderPath))
                {
                    try
                    {
                        var folderInfo = Directory.CreateDirectory(cacheFolderPath);
                    }
                    catch (Exception ex)
                    {
                        var message = String.Concat(StringTable.ReadString(56168), cacheFolderPath, StringTable.ReadString(13295), ExceptionMessageFormatter.GetText(ex));
                        log.Error(message);
                        MessageBox.Show(message);
                        cacheFolderPath = string.Empty;
                    }
                }
            }

            return cacheFolderPath;
        }

        private string CreateLogFolder()
        {
            // The base path comes from a different holder than the application data folder, so the
            // log folder is not placed under it.
            var logFolderPath = Path.Combine(SingletonHolder1252.GetValue(), StringTable.ReadString(578));
            if (!string.IsNullOrEmpty(logFolderPath))
            {
                try
                {
                    var folderInfo = Directory.CreateDirectory(logFolderPath);
                }
                catch (Exception ex)
                {
                    var message = String.Concat(StringTable.ReadString(56227), logFolderPath, StringTable.ReadString(13295), ExceptionMessageFormatter.GetText(ex));
                    log.Error(message);
                    MessageBox.Show(message);
                    logFolderPath = string.Empty;
                }
            }

            return logFolderPath;
        }

        /// <summary>
        /// A settings request only sends the email report.
        /// </summary>
        private void HandleSettingsRequest(object sender, EventArgs e)
        {
            this.SendReportByEmail();
        }
    }
}
