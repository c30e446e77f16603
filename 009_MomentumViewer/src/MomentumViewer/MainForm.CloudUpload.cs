/*
 * Uploads the selected image's study to the cloud service from the main form. It checks form state
 * and the image file, runs redaction, asks the user for a status or category value and stores any
 * change in the database. It then connects, creates a cloud patient and study, processes the DICOM
 * series into one file, uploads it and sends a notification or invite. Each failed stage shows a
 * message and returns false, so later stages run only after earlier ones succeed. The fields
 * currentStatus and category hold contact values between calls and are refreshed here. The
 * momentumTools instance is shared with CloudUtils, and its base file name is swapped during
 * processing and restored before returning.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

using PelvoNo;
using PelvoNo.Cloud;
using PelvoNo.Constants;
using PelvoNo.Database;
using PelvoNo.MomentumCloudDataService;

using Singletons;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        #region network

        #region cloud_upload

        /// <summary>
        /// Returns true only when processing and upload both succeed. A failed notification
        /// afterwards shows an error but still leaves the result true. Returns false at once when
        /// RetryCount is zero.
        /// </summary>
        private async Task<bool> UploadToCloudAsync()
        {
            bool success = false;

            if (RetryCount == 0)
                return false;

            // Playback is stopped before the remaining checks, so it stops even when the upload is
            // then refused.
            if (mediaPlayer != null)
                mediaPlayer.Ctlcontrols.stop();

            // Each guard below shows its own table message and aborts. Their order decides which
            // message the user sees first.
            if (actionButton2.Checked)
            {
                MessageBox.Show(StringTable.ReadString(51386));
                return false;
            }

            if (!dragModeCheckBox.Checked)
            {
                MessageBox.Show(StringTable.ReadString(97164));
                return false;
            }

            // currentViewer must be set, because its position in thumbnailPanel selects the image
            // path below.
            if (pageWidth <= EmbeddedData.ReadInt(31168) || currentViewer == null)
            {
                MessageBox.Show(StringTable.ReadString(97320));
                return false;
            }

            // The viewer's index in thumbnailPanel.Controls is used directly as the index into
            // imagePaths, so both must keep the same order.
            int index = thumbnailPanel.Controls.IndexOf(currentViewer);
            string imagePath = imagePaths[index];
            // Builds a second path in the same folder: the directory, a table string, the base
            // name without its extension, then another table string. When that file exists it
            // serves as the source copy of the image.
            string sourcePath = string.Concat(Path.GetDirectoryName(imagePath), StringTable.ReadString(32973), Path.GetFileNameWithoutExtension(imagePath), StringTable.ReadString(48168));

            if (!File.Exists(imagePath) && !File.Exists(sourcePath))
            {
                MessageBox.Show(StringTable.ReadString(61731) + imagePath);
                return false;
            }

            // When the source copy exists, the image is restored from it before redaction, so
            // redaction starts from that copy. A failed restore aborts without a message.
            if (File.Exists(sourcePath) && !ImageUtils.RestoreImage(sourcePath, imagePath))
                return false;

            try
            {
                // A null Rects marks failure. DicomBlacklist is compared with an embedded value to
                // choose which message explains it.
                RedactRectsRet redactResult = await momentumTools.RedactRects(imagePath);

                if (redactResult.Rects == null)
                {
                    if ((int)redactResult.DicomBlacklist != EmbeddedData.ReadInt(31192))
                    {
                        MessageBox.Show(StringTable.ReadString(97427) + redactResult.DicomBlacklist.ToString());
                    }
                    else
                    {
                        // On this branch the global last error, if any, is shown before the
                        // general message.
                        if (!string.IsNullOrEmpty(Globals.strLastErrorMessage))
                            MessageBox.Show(Globals.strLastErrorMessage);

                        MessageBox.Show(StringTable.ReadString(97494));
                    }

                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringTable.ReadString(32372) + ex.Message);
                return false;
            }

            // In the free edition, after redaction succeeds, the image file is deleted when its
            // source copy also exists. Any delete error is ignored.
            if (m_FreeEdition)
            {
                if (File.Exists(sourcePath) && File.Exists(imagePath))
                {
                    try
                    {
                        File.Delete(imagePath);
                    }
                    catch
                    {
                    }
                }
            }

            // When results are not appended and either field is empty, both are looked up for
            // PatientId. Each non-empty stored value replaces its field, and empty stored values
            // leave the fields unchanged.
            if (!AppendResults)
            {
                if (string.IsNullOrEmpty(currentStatus) || string.IsNullOrEmpty(category))
                {
                    string storedStatus = null;
                    string storedCategory = null;

                    database.GetEmailAddrAndPhoneForPatient(PatientId, out storedStatus, out storedCategory, EmbeddedData.ReadInt(31204) != 0);

                    if (!string.IsNullOrEmpty(storedStatus))
                        currentStatus = storedStatus;

                    if (!string.IsNullOrEmpty(storedCategory))
                        category = storedCategory;
                }
            }

            string selection = string.Empty;
            string selectedStatus = string.Empty;
            string selectedCategory = string.Empty;
            bool flag;
            bool cancelled;

            // categoryOnly is true only when a status is known and category is empty. For example,
            // status set with category empty gives true, and both empty gives false.
            bool categoryOnly = false;
            if (!string.IsNullOrEmpty(currentStatus) && string.IsNullOrEmpty(category))
                categoryOnly = true;

            // The dialog returns one trimmed string. flag says whether it is a status (true) or a
            // category (false), so only one of selectedStatus and selectedCategory is filled.
            selection = InputEmailOrPhone(currentStatus, category, categoryOnly, EmbeddedData.ReadInt(31216) != 0, out flag, out cancelled).Trim();

            if (flag)
                selectedStatus = selection;
            else
                selectedCategory = selection;

            // Cancel is checked after the split but before any database write, so a cancelled
            // dialog changes nothing stored.
            if (cancelled)
                return false;

            // A changed value is written against PatientIdSource, with AppendResults passed
            // through. The field in memory takes the new value even when the write fails, after
            // the error is shown.
            if (flag && !string.IsNullOrEmpty(selectedStatus))
            {
                if (selectedStatus != currentStatus)
                {
                    if (!database.UpdateEmailAddrForPatient(PatientIdSource, selectedStatus, AppendResults))
                        MessageBox.Show(StringTable.ReadString(97770) + Globals.strLastErrorMessage);

                    currentStatus = selectedStatus;
                }
            }
            else if (!string.IsNullOrEmpty(selectedCategory) && selectedCategory != category)
            {
                if (!database.UpdatePhoneNumForPatient(PatientIdSource, selectedCategory, AppendResults))
                    MessageBox.Show(StringTable.ReadString(97833) + Globals.strLastErrorMessage);

                category = selectedCategory;
            }

            // The cloud helper is given the same momentumTools instance that the form uses.
            CloudUtils cloudUtils = new CloudUtils();
            cloudUtils.m_Tools = momentumTools;

            // On a failed connection the message uses the global last error, or a fallback table
            // string when that error is empty.
            if (!cloudUtils.Connect())
            {
                string error;
                if (string.IsNullOrEmpty(Globals.strLastErrorMessage))
                    error = StringTable.ReadString(83042);
                else
                    error = Globals.strLastErrorMessage;

                MessageBox.Show(StringTable.ReadString(83107) + error);
                return false;
            }

            // After the session refresh, the account needs both a user Guid and a practice Guid.
            // An empty Guid in either aborts without a message.
            CloudUtils.RefreshSession(cloudUtils);

            if (CloudUtils.GetAccount().UserId == Guid.Empty)
                return false;

            if (CloudUtils.GetAccount().PracticeId == Guid.Empty)
                return false;

            Guid firstGuid = Guid.Empty;

            string lastName = null;
            string firstName = null;
            string middleName = null;
            string prefix = null;
            NameUtils.SplitPersonName(PatientName, EmbeddedData.ReadInt(31236) != 0, ref lastName, ref firstName, ref middleName, ref prefix);

            int accessType = EmbeddedData.ReadInt(31244);

            // The patient account is built from table strings and embedded flags and is tied to
            // the signed-in practice. Its number and name are set only after a valid account
            // number is obtained.
            UserAccount account = new UserAccount();
            account.Email = StringTable.ReadString(97892);
            account.FirstName = StringTable.ReadString(97925);
            account.LastName = StringTable.ReadString(97932);
            account.IsPatient = EmbeddedData.ReadInt(31252) != 0;
            account.PracticeId = CloudUtils.GetAccount().PracticeId;
            account.EmailOptIn = EmbeddedData.ReadInt(31256) != 0;
            account.SmsOptIn = EmbeddedData.ReadInt(31260) != 0;
            account.Phone = string.Empty;

            int accountNumber = cloudUtils.GetAccountNumber();

            // A number at or below the embedded threshold is treated as an error code. Four
            // specific values each append their own detail string, and the message adds the global
            // error title and text before aborting.
            if (accountNumber <= EmbeddedData.ReadInt(31264))
            {
                string reason = StringTable.ReadString(97941);

                if (accountNumber == EmbeddedData.ReadInt(31268))
                    reason = reason + StringTable.ReadString(98062);
                else if (accountNumber == EmbeddedData.ReadInt(31272))
                    reason = reason + StringTable.ReadString(98121);
                else if (accountNumber == EmbeddedData.ReadInt(31276))
                    reason = reason + StringTable.ReadString(98196);
                else if (accountNumber == EmbeddedData.ReadInt(31280))
                    reason = reason + StringTable.ReadString(98237);

                MessageBox.Show(string.Concat(new string[]
                {
                    reason,
                    Environment.NewLine,
                    Environment.NewLine,
                    Globals.strLastErrorTitle,
                    StringTable.ReadString(13295),
                    Globals.strLastErrorMessage,
                    Environment.NewLine,
                    Environment.NewLine,
                    StringTable.ReadString(98262),
                    Environment.NewLine,
                    StringTable.ReadString(98448)
                }));

                return false;
            }

            account.AccountNumber = accountNumber;
            // AccountName is the decimal text of the number; for example, 1024 becomes "1024".
            account.AccountName = accountNumber.ToString();

            // CreatePatient fills firstGuid, which later identifies the patient for the study and
            // for notifications.
            if (!cloudUtils.CreatePatient(account, ref firstGuid))
            {
                MessageBox.Show(StringTable.ReadString(98545) + Globals.strLastErrorMessage);
                return false;
            }

            // Access details are saved once the cloud patient exists and before the study is
            // created. A later failure in this method does not undo this record.
            SaveCloudAccess(PatientId, PatientName, lastAcquisitionDate, currentStatus, category, accountNumber, accessType, exportStartTime);

            bool created = false;
            Guid secondGuid = Guid.Empty;

            // CreateStudy fills secondGuid, the study that the processed file is uploaded to.
            if (!cloudUtils.CreateStudy(firstGuid, CloudUtils.GetAccount().PracticeId, exportEndTime, ref secondGuid))
                MessageBox.Show(StringTable.ReadString(98600) + Globals.strLastErrorMessage);
            else
                created = true;

            if (!created)
            {
                success = false;
                return success;
            }

            // The base file name on momentumTools is replaced by DestinationPath while the series
            // is processed. The saved value is put back just before the method returns.
            string tempFolder = CleanTempFolder();
            string savedBaseFileName = momentumTools.m_WebMockupBaseFileName;
            momentumTools.m_WebMockupBaseFileName = DestinationPath;
            string resultPath = string.Empty;

            try
            {
                // pageWidth is captured here as the image count shown in the success popup.
                int imageCount = pageWidth;

                progressBar.Style = (ProgressBarStyle)EmbeddedData.ReadInt(31356);

                // Processing writes JPEG output into the cleaned temp folder. On success RetStr
                // holds the result file path; on failure it is compared with a table string to
                // choose the message.
                ProcessDICOMSeriesRet result = await ProcessDICOMSeries(ExportPath, (ImageProcessMode)EmbeddedData.ReadInt(31360), tempFolder, ImageFormat.Jpeg);

                success = result.Success;
                if (success)
                    resultPath = result.RetStr;

                progressBar.Style = (ProgressBarStyle)EmbeddedData.ReadInt(31372);

                if (!success)
                {
                    if (result.RetStr == StringTable.ReadString(98881))
                    {
                        HideProgressPanel();
                        MessageBox.Show(StringTable.ReadString(98920));
                    }
                    else
                    {
                        MessageBox.Show(StringTable.ReadString(99025) + Globals.strLastErrorMessage);
                    }
                }
                else if (string.IsNullOrEmpty(resultPath) || !File.Exists(resultPath))
                {
                    success = false;

                    string message = StringTable.ReadString(98838);
                    if (!string.IsNullOrEmpty(resultPath))
                        message = string.Concat(message, StringTable.ReadString(13295), resultPath);

                    MessageBox.Show(message);
                }
                else
                {
                    // The upload targets secondGuid with exportStartTime. On success a popup is
                    // shown and the activity is logged with patient fields joined by a separator
                    // string. The log ends with selectedStatus, which is empty when a category was
                    // chosen.
                    bool uploaded = await cloudUtils.UploadStudyFileAsync(resultPath, secondGuid, exportStartTime);

                    if (!uploaded)
                    {
                        success = false;
                        MessageBox.Show(StringTable.ReadString(98657) + Globals.strLastErrorMessage);
                    }
                    else
                    {
                        ShowPopup(
                            StringTable.ReadString(98738),
                            string.Concat(new string[]
                            {
                                imageCount.ToString(),
                                StringTable.ReadString(98769),
                                Environment.NewLine,
                                BuildPatientHeader(),
                                Environment.NewLine,
                                BuildFileName()
                            }),
                            (PopupNotificationType)EmbeddedData.ReadInt(31416),
                            EmbeddedData.ReadInt(31420));

                        database.LogActivity(
                            (DBUtils.ActivityAction)EmbeddedData.ReadInt(31424),
                            string.Concat(new string[]
                            {
                                PatientId,
                                StringTable.ReadString(7794),
                                PatientName,
                                StringTable.ReadString(7794),
                                Convert.ToString(PatientBirthDate),
                                StringTable.ReadString(7794),
                                selectedStatus
                            }));
                    }
                }
            }
            catch (Exception ex)
            {
                success = false;
                MessageBox.Show(StringTable.ReadString(32372) + ex.Message);
            }

            // The result file is removed whether or not the upload worked, as long as a path was
            // returned.
            if (!string.IsNullOrEmpty(resultPath))
            {
                if (File.Exists(resultPath))
                    File.Delete(resultPath);
            }

            // After a successful upload, notification goes through the channel the dialog chose:
            // status when flag is true, category otherwise. Each is sent as an invite instead when
            // the invite field is set. A failure here shows a message but keeps the result true.
            if (success)
            {
                if (flag)
                {
                    if (m_BabyFlixEnabled)
                    {
                        if (cloudUtils.SendBabyFlixInvite(firstGuid, selectedStatus, m_LicensePostalCode, m_LicenseCountryCode))
                            ShowPopup(StringTable.ReadString(99090), StringTable.ReadString(99135), (PopupNotificationType)EmbeddedData.ReadInt(31468), EmbeddedData.ReadInt(31472));
                        else
                            MessageBox.Show(StringTable.ReadString(99234) + Globals.strLastErrorMessage);
                    }
                    else if (cloudUtils.SendStatusNotification(firstGuid, selectedStatus))
                    {
                        ShowPopup(StringTable.ReadString(99329), StringTable.ReadString(99356), (PopupNotificationType)EmbeddedData.ReadInt(31476), EmbeddedData.ReadInt(31480));
                    }
                    else
                    {
                        MessageBox.Show(StringTable.ReadString(99437) + Globals.strLastErrorMessage);
                    }
                }
                else if (m_BabyFlixEnabled)
                {
                    if (cloudUtils.SendBabyFlixInvite(firstGuid, selectedCategory, m_LicensePostalCode, m_LicenseCountryCode))
                        ShowPopup(StringTable.ReadString(99090), StringTable.ReadString(99514), (PopupNotificationType)EmbeddedData.ReadInt(31484), EmbeddedData.ReadInt(31488));
                    else
                        MessageBox.Show(StringTable.ReadString(99637) + Globals.strLastErrorMessage);
                }
                else if (cloudUtils.SendCategoryNotification(firstGuid, selectedCategory))
                {
                    ShowPopup(StringTable.ReadString(99329), StringTable.ReadString(99730), (PopupNotificationType)EmbeddedData.ReadInt(31492), EmbeddedData.ReadInt(31496));
                }
                else
                {
                    MessageBox.Show(StringTable.ReadString(99843) + Globals.strLastErrorMessage);
                }
            }

            // Popups are cleared and the saved base file name restored whether or not the upload
            // succeeded.
            popupNotifiers.Clear();
            momentumTools.m_WebMockupBaseFileName = savedBaseFileName;

            return success;
        }

        #endregion

        #endregion // network
    }
}
