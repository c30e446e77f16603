/*
 * Runs the redact action for the image selected in the thumbnail panel. It first decides whether
 * the user may modify studies, either by access level or by a privilege lookup against the
 * database. It then opens the selected file as DICOM and writes its image to a temporary JPEG in
 * the user's folder. That JPEG and the stored logo settings are handed to RedactionConfigForm, and
 * confirmed rectangles and logo values are recorded back. The temporary file is deleted
 * afterwards, and in the free edition the input file is removed when a JPG copy sits beside it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using PelvoNo.Constants;
using PelvoNo;

namespace MomentumViewer
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        private void RedactButtonClick(System.Object sender, System.EventArgs e) {
            Boolean userCanModifyStudies;
            // Users at Technician level or above skip the privilege lookup entirely; everyone else
            // starts with modification denied and needs the lookups below to grant it.
            if (PelvoNo.Constants.Globals.LoggedInAccessLevel >= PelvoNo.Constants.Access_Levels.Technician)
            {
                userCanModifyStudies = true;
            }
            else
            {
                bool bLookupFailed;
                // bLookupFailed reports whether the limited-studies modify privilege could be
                // read; if it is set, no database check runs and the user stays unable to modify.
                string userLimitedModify = CommonTools.GetPrivilegeValue(PelvoNo.Constants.Privileges.LIMITED_STUDIES, PelvoNo.Constants.Privileges.MODIFY, string.Empty, out bLookupFailed, false);
                bool bRes;
                Int32 iResVal = 0;
                userCanModifyStudies = false;
                if (!bLookupFailed)
                {
                    // A true result from the database grants modification. On a false result,
                    // iResVal selects which message is shown. Only the PRIVILEGE_ENABLED branch
                    // returns early, but the other two also leave userCanModifyStudies false, so
                    // the rest of the method does nothing.
                    bRes = database.getUserPrivilegeValue(PelvoNo.Constants.Privileges.COLLECTION_PROTOCOL_PRIVILEGE, userLimitedModify, ref iResVal);
                    if (bRes == true)
                    {
                        userCanModifyStudies = true;
                    }
                    else if(iResVal == PelvoNo.Constants.Privileges.PRIVILEGE_ENABLED)
                    {
                        Tools.Utils.ShowMessageBox(MyUIStrings.MsgBoxValueFromDatabaseNotFound);
                        return;
                    }
                    else if (iResVal == PelvoNo.Constants.Privileges.PRIVILEGE_DISABLED)
                    {
                        Tools.Utils.ShowMessageBox(String.Concat(MyUIStrings.MsgBoxSetUserModifyAccessError, PelvoNo.Constants.Globals.strLastErrorMessage));
                    }
                    else
                    {
                        Tools.Utils.ShowMessageBox(MyUIStrings.MsgBoxUserPrivilegeNotExistInsert);
                    }
                }
            }


            int i = 0;
            string strInputFile;


            if (userCanModifyStudies)
            {
                // Nothing is done unless a viewer is selected and has a loaded bitmap.
                if (currentViewer == null || currentViewer.ImageBitmap == null)
                {
                    Tools.Utils.ShowMessageBox(MyUIStrings.MsgBoxPleaseLoadImage);
                }
                else
                {
                    // get the image
                    i = thumbnailPanel.Controls.IndexOf(currentViewer);

                    // The viewer's position among the thumbnail panel controls is used as an index
                    // into imagePaths, so the two must stay in the same order.
                    strInputFile = imagePaths[i];
                    // Names a JPG sibling of the input in the same folder. For example, a path
                    // such as "C:\img\scan.dcm" gives "C:\img", the separator, "scan" and the JPG
                    // extension.
                    string strTempFileName = Path.GetDirectoryName(strInputFile) + MyUIStrings.PathSeparator + Path.GetFileNameWithoutExtension(strInputFile) + MyUIStrings.JpgExtension;
                    // The method continues if either the input file or its JPG sibling exists, and
                    // stops only when both are missing.
                    if ((!File.Exists(strInputFile)))
                    {
                        if (!File.Exists(strTempFileName))
                        {
                            Tools.Utils.ShowMessageBox(MyUIStrings.ImagePathNotFoundForUpdateThumbNail + strInputFile);
                            return;
                        }
                    }

                    // When the JPG sibling already exists, RedactionTools.CanReplaceRedactedImage
                    // must return true or the method stops here.
                    if (File.Exists(strTempFileName) && !RedactionTools.CanReplaceRedactedImage(strTempFileName, strInputFile))
                    {
                        return;
                    }

                    string strOutputFile;
                    // method holds the name of the current stage and is updated as the work moves
                    // on, so the outer catch can say where an exception happened.
                    string method = MyUIStrings.MethodNameAnonymizeDICOM;
                    try
                    {
                        // A null Image in the result means the file could not be used as DICOM.
                        // The blacklist reason is added to the message unless it is
                        // DicomFileIsNull.
                        RedactRectsRet redactRet = momentumTools.OpenDicom(strInputFile);
                        if (redactRet.Image == null)
                        {
                            string msg = MyUIStrings.MsgBoxNotDICOMImageFile;
                            if (redactRet.DicomBlacklist != PelvoNo.Media.BlacklistedDicom.DicomFileIsNull)
                            {
                                msg = String.Concat(msg, Environment.NewLine, redactRet.DicomBlacklist.ToString());
                            }

                            Tools.Utils.ShowMessageBox(msg);
                            return;
                        }
                        else
                        {
                            string strUniqueName = Path.GetRandomFileName();
                            // A random file name inside the databaseUser folder, ending in the
                            // redacted suffix, keeps the temporary JPEG from clashing with
                            // existing files.
                            strOutputFile = databaseUser + MyUIStrings.PathSeparator + strUniqueName + MyUIStrings.RedactedImageSuffix;
                            method = MyUIStrings.MsgBoxShowRectangle;
                            Boolean bCopyFailed = false;

                            try
                            {
                                // Writes the DICOM image as JPEG at quality 100. If the copy
                                // fails, the error is shown and the dialog is skipped.
                                CImageHandler.Copy(redactRet.Image, strOutputFile, CImageHandler.CImageFormats.Jpeg, 100);
                            }
                            catch (Exception ex)
                            {
                                bCopyFailed = true;
                                Tools.Utils.ShowMessageBox(String.Concat(MyUIStrings.MsgBoxMapDICOMJPGFaile, ex.Message));
                            }

                            if (!bCopyFailed)
                            {
                                method = MyUIStrings.MethodNameMapPoints;
                                RedactionConfigForm redactDicomImageForm = new RedactionConfigForm();
                                Rectangle redactionRect = new Rectangle();
                                string strDescriptionOfCP;
                                try
                                {
                                    // The starting logo rectangle comes from saved settings, and
                                    // if building it throws, Rectangle.Empty is used instead.
                                    redactionRect = new Rectangle(Properties.Settings.Default.LogoX, Properties.Settings.Default.LogoY, Properties.Settings.Default.LogoWidth, Properties.Settings.Default.LogoHeight);
                                }
                                catch (Exception ex)
                                {
                                    Tools.Utils.ShowMessageBox(String.Concat(MyUIStrings.MsgBoxLoadLogoPositionFailed, ex.Message));
                                    redactionRect = Rectangle.Empty;
                                }

                                strDescriptionOfCP = Properties.Settings.Default.LogoFile;
                                // The saved logo file name decides whether the stored rectangles
                                // are kept. A trimmed name with a space is reset to the default
                                // rects and anonymized rect. So is a name containing none of the
                                // redacted suffix, "XrayExam", "XrayAnatomy" or "USound". For
                                // example, "XrayExam01" keeps its values, while "my logo" is
                                // reset.
                                if (!String.IsNullOrEmpty(strDescriptionOfCP))
                                {
                                    string strtem = strDescriptionOfCP.Trim();
                                    if (strtem.Contains(" "))
                                    {
                                        strDescriptionOfCP = string.Empty;
                                        redactRet.Rects = MyUIDefaultValues.DefaultRedactionRects;
                                        redactionRect = MyUIDefaultValues.DefaultAnonymizedRect;
                                    }
                                    else if (!strtem.Contains(MyUIStrings.RedactedImageSuffix))
                                    {
                                        if (!strtem.Contains("XrayExam"))
                                        {
                                            if (!strtem.Contains("XrayAnatomy"))
                                            {
                                                if (!strtem.Contains("USound"))
                                                {
                                                    strDescriptionOfCP = string.Empty;
                                                    redactRet.Rects = MyUIDefaultValues.DefaultRedactionRects;
                                                    redactionRect = MyUIDefaultValues.DefaultAnonymizedRect;
                                                }
                                            }
                                        }
                                    }
                                }

                                method = MyUIStrings.MsgBoxShowRectangleForAnonymization;
                                // The dialog gets the temporary JPEG, the device identity from the
                                // DICOM, and the rectangles and logo chosen above.
                                redactDicomImageForm.initConfig(momentumTools, strOutputFile, redactRet.Manufacturer, redactRet.Model, redactRet.Revision, redactRet.Rects, strDescriptionOfCP, redactionRect);
                                method = MyUIStrings.MsgBoxInitRedactDicomImageFormComplete;
                                // Only an OK result records anything. The chosen rectangles are
                                // stored per manufacturer, model and revision, and the logo file
                                // and rectangle are copied into the settings before the window and
                                // image are refreshed.
                                if(redactDicomImageForm.ShowDialog() == DialogResult.OK)
                                {
                                    method = MyUIStrings.MsgBoxUpdateDate;
                                    Rectangle[] tempRects = redactDicomImageForm.m_RedactionRects.ToArray();
                                    RecordCapture(redactRet.Manufacturer, redactRet.Model, redactRet.Revision, tempRects);
                                    Properties.Settings.Default.LogoFile = redactDicomImageForm.m_LogoFile;
                                    redactionRect = redactDicomImageForm.m_LogoRect;
                                    Properties.Settings.Default.LogoX = redactionRect.X;
                                    Properties.Settings.Default.LogoY = redactionRect.Y;
                                    Properties.Settings.Default.LogoWidth = redactionRect.Width;
                                    Properties.Settings.Default.LogoHeight = redactionRect.Height;
                                    ConfigureWindow();
                                    RefreshCurrentImage();
                                }
                                // The dialog is disposed whether or not it was confirmed, before
                                // the temporary file is deleted.
                                redactDicomImageForm.Dispose();

                                try
                                {
                                    FileInfo fi = new FileInfo(strOutputFile);
                                    // Forces collection and finalizers to run first, so that
                                    // objects still holding the temporary JPEG can let go of it
                                    // before the lock check.
                                    GC.Collect();
                                    GC.WaitForPendingFinalizers();
                                    if (!MomentumTools.IsFileLocked(fi))
                                    {
                                        fi.Delete();
                                    }
                                    else
                                    {
                                        // A locked file is left on disk and its path is reported,
                                        // while a delete error is caught and shown with its
                                        // message.
                                        Tools.Utils.ShowMessageBox(String.Concat(MyUIStrings.MsgBoxUnableToIteratedRedactedFile, strOutputFile));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Tools.Utils.ShowMessageBox(String.Concat(MyUIStrings.MsgBoxUnableToDeleteRedactedFile, strOutputFile, MyUIStrings.MsgBoxErrorSeparator, ex.Message));
                                }
                            }
                        }
                    }

                    catch (Exception ex)
                    {
                        // Reports any exception from opening, copying or configuring, prefixed
                        // with the stage stored in method.
                        Tools.Utils.ShowMessageBox(String.Concat(method, MyUIStrings.MsgBoxExceptionMsg, ex.Message));
                    }

                    // In the free edition the input file is deleted when its JPG sibling also
                    // exists, and any failure to delete is silently ignored.
                    if (this.m_FreeEdition)
                    {
                        if (File.Exists(strTempFileName) && File.Exists(strInputFile))
                        {
                            try
                            {
                                File.Delete(strInputFile);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            // Every path ends here without a result; the outcome is shown only through message
            // boxes, settings and files.
            return;

        }
    }
}
