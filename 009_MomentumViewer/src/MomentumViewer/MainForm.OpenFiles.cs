/*
 * Startup work for the main form: window and viewer settings from Program's config are bound and
 * saved, license endpoints are probed, the image pane is created, and the first pending path is
 * opened. The fields viewerPane, imagePaths, defaultCustomerName, m_FreeEdition and m_CineLicensed
 * are shared between these methods. CreateViewerPane has to leave viewerPane non-null before
 * OpenPendingFiles runs, because that method calls viewerPane.ClearImages without a null check. A
 * pending path that is missing on disk can be recovered from a MomentumStore folder next to it
 * before it is opened as DICOM or handed to the media player.
 */
using MomentumViewer.Properties;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using DICOMSharp.Data;

using PelvoNo;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// The three form binds come before the try block, so an exception from them goes to the
        /// caller and no message box is shown.
        /// </summary>
        private void ConfigureWindow()
        {
            Form fd = Program.getDisplayForm();

            BinderUtil.Bind(fd, Program.getBoolConfig("IsMaximized"));
            BinderUtil.Bind(fd, (FormWindowState)Program.getIntConfig("MaximizeMode"));
            BinderUtil.Bind(fd, (FormStartPosition)Program.getIntConfig("CenterToScreen"));

            try
            {
                // If any bind in this block throws, the binds after it and SaveConfig are skipped,
                // and the error is shown in a message box owned by the display form.
                BinderUtil.Bind(configManager.Config.AppSettings.Settings["DefaultDownloadMethodWasSet"], Program.getBoolConfig("DefaultDownloadMethodWasSet"));

                BinderUtil.Bind(configManager.Config.AppSettings.Settings["WindowStartHeight"], Program.getIntConfig("WindowStartHeight"));
                BinderUtil.Bind(configManager.Config.AppSettings.Settings["WindowStartWidth"], Program.getIntConfig("WindowStartWidth"));
                BinderUtil.Bind(configManager.Config.AppSettings.Settings["WindowStartX"], Program.getIntConfig("WindowStartX"));
                BinderUtil.Bind(configManager.Config.AppSettings.Settings["WindowStartY"], Program.getIntConfig("WindowStartY"));

                // Save the current imagepane settings to the configuration file
                BinderUtil.Bind(configManager.Config.AppSettings.Settings["PaneBorderVisible"], Program.getBoolConfig("PaneBorderVisible"));
                // The colour is stored as its signed ARGB integer in text form; opaque red, for
                // example, is saved as "-65536".
                BinderUtil.Bind(configManager.Config.AppSettings.Settings["PaneBorderColor"], Program.getColorConfig("PaneBorderColor").ToArgb().ToString());
                BinderUtil.Bind(configManager.Config.AppSettings.Settings["ShowImageInfo"], Program.getBoolConfig("ShowImageInfo"));
                BinderUtil.Bind(configManager.Config.AppSettings.Settings["ShowOverlay"], Program.getBoolConfig("ShowOverlay"));
                BinderUtil.Bind(configManager.Config.AppSettings.Settings["ShowVoiDialog"], Program.getBoolConfig("ShowVoiDialog"));
                BinderUtil.Bind(configManager.Config.AppSettings.Settings["ShowWaitCursor"], Program.getBoolConfig("ShowWaitCursor"));
                BinderUtil.Bind(configManager.Config.AppSettings.Settings["MouseEnabled"], Program.getBoolConfig("MouseEnabled"));
                BinderUtil.Bind(configManager.Config.AppSettings.Settings["MouseLeftButtonAction"], Program.getStringConfig("MouseLeftButtonAction"));
                BinderUtil.Bind(configManager.Config.AppSettings.Settings["MouseRightButtonAction"], Program.getStringConfig("MouseRightButtonAction"));
                BinderUtil.Bind(configManager.Config.AppSettings.Settings["MouseMiddleButtonAction"], Program.getStringConfig("MouseMiddleButtonAction"));
                BinderUtil.Bind(configManager.Config.AppSettings.Settings["MouseWheelAction"], Program.getStringConfig("MouseWheelAction"));
                BinderUtil.Bind(configManager.Config.AppSettings.Settings["WWWC_Scale"], Program.getIntConfig("WWWC_Scale"));
                BinderUtil.Bind(configManager.Config.AppSettings.Settings["DownloadURL"], Program.getStringConfig("DownloadURL"));
                BinderUtil.Bind(configManager.Config.AppSettings.Settings["DisplayMode_Display_High_Quality_Mode"], Program.getBoolConfig("DisplayMode_Display_High_Quality_Mode"));
                BinderUtil.Bind(configManager.Config.AppSettings.Settings["DisplayMode_Show_Series_List"], Program.getBoolConfig("DisplayMode_Show_Series_List"));
                BinderUtil.Bind(configManager.Config.AppSettings.Settings["TelephoneNumber"], Program.getStringConfig("TelephoneNumber"));
                BinderUtil.Bind(configManager.Config.AppSettings.Settings["UseSystemResolution"], Program.getBoolConfig("UseSystemResolution"));

                configManager.SaveConfig();
            }
            catch (Exception x)
            {
                DialogResult result = MessageBox.Show(fd, "Error Binding Object(s) to Settings: " + x.Message);
            }
        }

        /// <summary>
        /// Three endpoints are tried in order, and defaultCustomerName is left holding the first
        /// one that answers. If none answers, the method returns false and the field still holds
        /// the last URL tried.
        /// </summary>
        private bool CheckLicenseFile()
        {
            defaultCustomerName = Program.getLicenseServerURL() + "/licensefunctions.php";
            if (!NetworkUtils.URLExists(defaultCustomerName))
            {
                defaultCustomerName = "https://license-a.example/licensefunctions.php";
                if (!NetworkUtils.URLExists(defaultCustomerName))
                {
                    defaultCustomerName = "https://license-b.example/licensefunctions.php";
                    if (!NetworkUtils.URLExists(defaultCustomerName))
                    {
                        return false;
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Returns true at once when a pane already exists, without checking bInitSucceeded again.
        /// Otherwise the result is false if construction throws, or the pane's own bInitSucceeded
        /// flag if it does not.
        /// </summary>
        bool CreateViewerPane()
        {
            bool init = true;
            if (viewerPane != null) return init;
            try
            {
                MomentumViewerPane pane = new MomentumViewerPane();
                pane.Parent = splitContainer.Panel2;
                pane.bAsyncLoadImage = Program.getBoolConfig("asyncLoad");
                // Location and Size come from settings, but Dock = Fill below makes the parent
                // panel set the pane's bounds.
                pane.Location = new Point(Properties.Settings.Default.imageLocationX, Properties.Settings.Default.imageLocationY);
                pane.Size = new Size(Properties.Settings.Default.imageWidth, Properties.Settings.Default.imageHeight);
                pane.Dock = DockStyle.Fill;
                pane.Name = "viewerPane";
                pane.TabIndex = 0;
                viewerPane = pane;
            }
            catch
            {
                // An exception before the assignment to viewerPane leaves the field null, so a
                // later call will try to build the pane again.
                init = false;
            }
            if (init)
            {
                if (viewerPane != null)
                {
                    init = viewerPane.bInitSucceeded;
                    if (init)
                    {
                        viewerPane.showImageInfo = Program.getBoolConfig("ShowImageInfo");
                        viewerPane.showOverlay = Program.getBoolConfig("ShowOverlay");

                        // The pane's background is set to match layoutPanel's.
                        viewerPane.BackColor = layoutPanel.BackColor;
                    }
                }
            }

            return init;
        }

        /// <summary>
        /// Only imagePaths[0] is opened, and any other entries are ignored. Existing images are
        /// cleared first, so a return further down leaves the pane empty.
        /// </summary>
        private void OpenPendingFiles()
        {
            if (imagePaths.Any())
            {
                // Clear any Images that may be hanging around
                viewerPane.ClearImages();

                string path = imagePaths[0];

                // The free edition opens the path as it is and skips store recovery and the
                // media-player branch.
                if (m_FreeEdition)
                {
                    OpenDicomFile(path);
                    return;
                }

                // For a missing C:\data\img1, the method looks for
                // C:\data\MomentumStore\img1\tmp_archive, then for tmp_file in the same folder. An
                // archive is preferred and is decompressed into tmp_file.
                if (!File.Exists(path))
                {
                    string extractedPath = Path.Combine(Path.GetDirectoryName(path), "MomentumStore", Path.GetFileName(path), "tmp_file");
                    string archivePath = Path.Combine(Path.GetDirectoryName(path), "MomentumStore", Path.GetFileName(path), "tmp_archive");
                    if (File.Exists(archivePath))
                    {
                        if (GZipManipulator.Decompress(archivePath, extractedPath))
                        {
                            path = extractedPath;
                            try
                            {
                                // A failed delete is ignored; once the archive is gone, the next
                                // call takes the tmp_file branch.
                                File.Delete(archivePath);
                            }
                            catch { }
                        }
                        else
                        {
                            // On a failed decompression nothing is opened.
                            DialogResult result = MessageBox.Show("Error decompressing archive: " + archivePath);
                            return;
                        }
                    }
                    else if (File.Exists(extractedPath))
                    {
                        path = extractedPath;
                    }
                }

                DICOMData data = new DICOMData();
                bool status = DICOMSharp.IO.DICOMReader.readDICOMFile(data, path, true, logListener);
                // The media branch is taken only when the data passes verification and
                // ShowImageInfo is off.
                if (DICOMSharp.IO.DICOMReader.verifyDICOMFormat(data))
                {
                    if (!Program.getBoolConfig("ShowImageInfo"))
                    {
                        viewerPane.noAutoStand = true;
                        // Without a cine license the method returns here with noAutoStand set and
                        // no image opened.
                        if (!m_CineLicensed)
                        {
                            return;
                        }
                        // Both XML files are looked up in the folder of the possibly redirected
                        // path, and the creation tree wins when both exist. If neither exists,
                        // nothing is opened.
                        string xmlCreationTreeFilePath = Path.Combine(Path.GetDirectoryName(path), "DirectoryCreationTree.xml");
                        string xmlRecordTreeFilePath = Path.Combine(Path.GetDirectoryName(path), "DirectoryRecordTree.xml");
                        if (File.Exists(xmlCreationTreeFilePath))
                        {
                            PlayMedia(xmlCreationTreeFilePath);
                            return;
                        }
                        if (!File.Exists(xmlRecordTreeFilePath))
                        {
                            return;
                        }
                        PlayMedia(xmlRecordTreeFilePath);
                        return;
                    }
                }

                // This point is reached when verification fails or ShowImageInfo is on. The media
                // player is stopped, auto-stand is re-enabled and the path is opened through
                // OpenDicomFile.
                StopMediaPlayer();
                viewerPane.noAutoStand = false;
                OpenDicomFile(path);
            }
        }
    }
}
