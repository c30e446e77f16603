/*
 * Emails a report built from the images chosen in the thumbnail panel. It runs a chain of guard
 * checks, records the active and hidden thumbnails in shared lists on momentumTools, and asks for
 * a recipient through the address book dialog. It then exports or copies a report layout, runs an
 * external tool that writes the attachment file, builds an HTML or plain-text body from optional
 * templates, and sends the message over SMTP. The report, layout-copy and attachment files under
 * databaseUser are temporary: early exits remove whatever has been created so far, and the end of
 * the method removes the rest.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Windows.Forms;
using PelvoNo;
using PelvoNo.Database;
using MomentumViewer.Properties;
using Singletons;

namespace MomentumViewer
{
    public partial class MainForm
    {
        /// <summary>
        /// Every early exit before the mail is sent either says nothing or shows one message box
        /// and returns, so no half-built message is ever sent.
        /// </summary>
        private void SendReportByEmail()
        {
            // A zero RetryCount ends the method without any message, before any checks that would
            // show one.
            if (RetryCount == 0) return;
            if (!m_EmailImagesEnabled) return;
            // When actionButton2 is checked, the user only gets a notice and nothing is sent.
            if (actionButton2.Checked)
            {
                var res = MessageBox.Show(StringTable.ReadString(51386));
                return;
            }
            // The tool and both of its dependencies are resolved under the startup folder, and
            // each missing file produces its own message so the user knows which one is absent.
            var strToolPath = string.Concat(Application.StartupPath, StringTable.ReadString(56290));
            var strToolDependency1 = string.Concat(Application.StartupPath, StringTable.ReadString(56307));
            var strToolDependency2 = string.Concat(Application.StartupPath, StringTable.ReadString(56324));
            if (!File.Exists(strToolPath))
            {
                var res = MessageBox.Show(StringTable.ReadString(56343));
                return;
            }
            if (!File.Exists(strToolDependency1))
            {
                var res = MessageBox.Show(StringTable.ReadString(56430));
                return;
            }
            if (!File.Exists(strToolDependency2))
            {
                var res = MessageBox.Show(StringTable.ReadString(56517));
                return;
            }
            // A sender address that is empty or still equal to the stored default text counts as
            // not configured, so sending stops until it is set.
            if (string.IsNullOrEmpty(Settings.Default.EmailFromAddress) || string.Equals(Settings.Default.EmailFromAddress, StringTable.ReadString(56606)))
            {
                var res = MessageBox.Show(StringTable.ReadString(56647));
                return;
            }
            // The clinic name is checked the same way as the sender address: empty or default text
            // means not set.
            if (string.IsNullOrEmpty(Settings.Default.ClinicName) || string.Equals(Settings.Default.ClinicName, StringTable.ReadString(56783)))
            {
                MessageBox.Show(StringTable.ReadString(56818));
                return;
            }
            // Both lists are cleared first so that indexes from a previous run do not carry into
            // this one; momentumTools reads them later.
            momentumTools.m_SelectedIndexes.Clear();
            momentumTools.m_HiddenIndexes.Clear();
            var attachments = new List<string>();
            // Thumbnail control i is assumed to match imagePaths[i], so the index recorded here
            // also picks the image path.
            for (var i = 0; i < thumbnailPanel.Controls.Count; i++)
            {
                var viewer = thumbnailPanel.Controls[i] as ImageViewer;
                if (viewer.IsActive)
                {
                    momentumTools.m_SelectedIndexes.Add(i);
                    var filename = Path.GetFileName(imagePaths[i]);
                    attachments.Add(filename);
                }
                // A thumbnail can be both active and hidden, so it can land in both lists.
                if (viewer.IsHidden)
                {
                    momentumTools.m_HiddenIndexes.Add(i);
                }
            }
            // The address book dialog supplies the recipient and the password; cancelling it
            // leaves the method at the else branch without a message.
            var emailAddressBookDialog = new EmailAddressBookForm();
            string strToEmail;
            string strPassword;
            if (emailAddressBookDialog.ShowDialog() == DialogResult.OK)
            {
                strToEmail = emailAddressBookDialog.EmailAddress;
                strPassword = emailAddressBookDialog.Password;
                // The address book and the EmailReportOnly setting are only updated when a
                // password was entered; otherwise the check further down rejects the send.
                if (!string.IsNullOrEmpty(strPassword))
                {
                    // The password is converted to a SecureString and back, and the secure copy is
                    // disposed in finally whether or not the back-conversion throws.
                    var securePassword = MomentumTools.ConvertToSecureString(strPassword);
                    string insecurePassword;
                    try
                    {
                        insecurePassword = MomentumTools.ConvertToUnsecureString(securePassword);
                    }
                    finally
                    {
                        if (securePassword != null) securePassword.Dispose();
                    }
                    // The header field stored with the entry depends on whether the dialog asked
                    // for the report only.
                    var strAddEmailHeader = emailAddressBookDialog.EmailReportOnly ? StringTable.ReadString(7797) : StringTable.ReadString(56962);
                    // A missing EmailAddressBook setting is replaced with an empty collection so
                    // that the Contains and Add calls below cannot fail on null.
                    if (Settings.Default.EmailAddressBook == null)
                    {
                        Settings.Default.EmailAddressBook = new StringCollection();
                    }
                    // Entries are stored as address, separator, password, separator, header. The
                    // lookup compares against the bare address, so an item equal to that address
                    // is overwritten in place, and any other case appends a new composed entry.
                    if (!Settings.Default.EmailAddressBook.Contains(strToEmail))
                    {
                        var strAddressBookEmails = Settings.Default.EmailAddressBook;
                        var tmpArray = new string[]
                        {
                            strToEmail,
                            StringTable.ReadString(16812),
                            insecurePassword,
                            StringTable.ReadString(16812),
                            strAddEmailHeader
                        };
                        strAddressBookEmails.Add(string.Concat(tmpArray));
                    }
                    else
                    {
                        // IndexOf gives the position of the same item Contains just found, so the
                        // assignment replaces that item rather than adding a duplicate.
                        var intIndex = Settings.Default.EmailAddressBook.IndexOf(strToEmail);
                        var strAddressBookEmails = Settings.Default.EmailAddressBook;
                        var tmpArray = new string[]
                        {
                            strToEmail,
                            StringTable.ReadString(16812),
                            insecurePassword,
                            StringTable.ReadString(16812),
                            strAddEmailHeader
                        };
                        strAddressBookEmails[intIndex] = string.Concat(tmpArray);
                    }
                    Settings.Default.EmailReportOnly = emailAddressBookDialog.EmailReportOnly;
                }
            }
            else
            {
                return;
            }
            // An empty recipient stops the send with a titled message.
            if (string.IsNullOrEmpty(strToEmail))
            {
                var result = MessageBox.Show(StringTable.ReadString(56965), StringTable.ReadString(57082));
                return;
            }
            // The recipient is remembered before the password check, so it is kept even when the
            // send is then refused for a missing password.
            Settings.Default.LastEmailRecipient = strToEmail;
            if (string.IsNullOrEmpty(strPassword))
            {
                var result = MessageBox.Show(StringTable.ReadString(57115), StringTable.ReadString(57216));
                return;
            }
            // UTF-8 is set for both the body and the subject so that non-ASCII text from the
            // templates and settings stays intact.
            MailMessage emailMessage = new MailMessage(Settings.Default.EmailFromAddress, strToEmail);
            emailMessage.BodyEncoding = Encoding.UTF8;
            emailMessage.SubjectEncoding = Encoding.UTF8;
            var email = emailMessage;
            var success = true;
            // Files under databaseUser that match the pattern are removed from all subfolders
            // before new output is written. The first file that cannot be deleted shows its path
            // and the error, and the method ends.
            var filesToDelete = new DirectoryInfo(databaseUser).GetFiles(StringTable.ReadString(57249), SearchOption.AllDirectories);
            foreach (var file in filesToDelete)
            {
                try
                {
                    file.Delete();
                }
                catch (Exception ex)
                {
                    success = false;
                    var result = MessageBox.Show(string.Concat(StringTable.ReadString(57260), file.FullName, StringTable.ReadString(13295), ex.Message));
                }
                if (!success) return;
            }
            // All three working files sit under databaseUser, so the cleanup below knows exactly
            // which paths to remove.
            var reportFileName = string.Concat(databaseUser, StringTable.ReadString(57321));
            var layoutFileName = printLayoutName;
            var layoutCopyFileName = string.Concat(databaseUser, StringTable.ReadString(57344));
            var attachmentFileName = string.Concat(databaseUser, StringTable.ReadString(57367));
            // A report is only exported from the DICOM series when no custom layout is used. It is
            // exported as JPEG to reportFileName, and the method stops if the export reports
            // failure or leaves no file.
            if (!Settings.Default.UseCustomLayout)
            {
                if (!ProcessDicomSeriesSync(ExportPath, ImageProcessMode.StructuredReportExport, reportFileName, ImageFormat.Jpeg).Success)
                {
                    // On export failure, the message includes the last error text that the
                    // processing code left in Globals.
                    var res = MessageBox.Show(string.Concat(StringTable.ReadString(57390), PelvoNo.Constants.Globals.strLastErrorMessage));
                    return;
                }
                if (!File.Exists(reportFileName))
                {
                    var res = MessageBox.Show(string.Concat(StringTable.ReadString(57445), reportFileName));
                    return;
                }
            }
            // File.Copy without an overwrite flag throws if layoutCopyFileName already exists. In
            // that case, or on any other copy error, the exported report is removed and the method
            // ends.
            if (File.Exists(layoutFileName))
            {
                success = true;
                try
                {
                    File.Copy(layoutFileName, layoutCopyFileName);
                }
                catch (Exception ex)
                {
                    success = false;
                    var messageParts = new string[]
                    {
                        StringTable.ReadString(57482),
                        layoutFileName,
                        StringTable.ReadString(57531),
                        layoutCopyFileName,
                        StringTable.ReadString(13295),
                        ex.Message
                    };
                    var res = MessageBox.Show(string.Concat(messageParts));
                }
                if (!success)
                {
                    // Errors while deleting the report are swallowed here because the copy failure
                    // has already been reported to the user.
                    if (File.Exists(reportFileName))
                    {
                        try
                        {
                            File.Delete(reportFileName);
                        }
                        catch
                        {}
                    }
                    return;
                }
            }
            else if (Settings.Default.UseCustomLayout)
            {
                // A custom layout that cannot be found is fatal, while a missing layout without
                // the custom setting just skips the copy.
                var result = MessageBox.Show(StringTable.ReadString(57540));
                return;
            }
            // The command line is the tool path followed by literal switches mixed with the
            // password, the attachment path and the databaseUser folder, all joined without added
            // spaces, so each literal part must carry its own spacing and quoting.
            var commandParts = new string[]
            {
                strToolPath,
                StringTable.ReadString(57700),
                strPassword,
                StringTable.ReadString(57711),
                attachmentFileName,
                StringTable.ReadString(57716),
                databaseUser,
                StringTable.ReadString(57723)
            };
            // The tool's output text is not examined; whether it worked is judged only by whether
            // the attachment file exists afterwards.
            var commandOutput = MomentumGuardianLib.ShellCommand.ExecCommand(string.Concat(commandParts));
            if (File.Exists(attachmentFileName))
            {
                // The report is attached with a set media type, and its ContentId is formatted
                // from DestinationPath and a fixed part.
                var reportAttachment = new Attachment(attachmentFileName, StringTable.ReadString(57738));
                reportAttachment.ContentId = string.Format(StringTable.ReadString(57787), DestinationPath, StringTable.ReadString(57796));
                reportAttachment.Name = StringTable.ReadString(57819);
                email.Attachments.Add(reportAttachment);
            }
            else
            {
                // When no attachment was produced, the report and layout copy are removed quietly
                // before returning, so the next run starts clean.
                MessageBox.Show(string.Concat(StringTable.ReadString(57842), attachmentFileName));
                if (File.Exists(reportFileName))
                {
                    try
                    {
                        File.Delete(reportFileName);
                    }
                    catch
                    {}
                }
                if (File.Exists(layoutCopyFileName))
                {
                    try
                    {
                        File.Delete(layoutCopyFileName);
                    }
                    catch
                    {}
                }
                return;
            }
            // The plain-text template, HTML template, logo and signature are all optional files in
            // the startup folder; each one that is missing changes how the body is built instead
            // of stopping the send.
            var plainTextTemplateFile = string.Concat(Application.StartupPath, StringTable.ReadString(57889));
            var htmlTemplateFile = string.Concat(Application.StartupPath, StringTable.ReadString(57928));
            var logoFile = string.Concat(Application.StartupPath, StringTable.ReadString(57967));
            var signatureFile = string.Concat(Application.StartupPath, StringTable.ReadString(57994));
            var emailFooterHtml = StringTable.ReadString(38901);
            var emailSubject = Settings.Default.EmailSubject;
            // Two placeholders in the configured subject are swapped for DestinationPath and for
            // the footer text; a subject without them is used as is.
            if (emailSubject.IndexOf(StringTable.ReadString(58027)) >= 0)
            {
                emailSubject = emailSubject.Replace(StringTable.ReadString(58027), Convert.ToString(DestinationPath));
            }
            if (emailSubject.IndexOf(StringTable.ReadString(58052)) >= 0)
            {
                emailSubject = emailSubject.Replace(StringTable.ReadString(58052), emailFooterHtml);
            }
            // An existing HTML template takes priority over the plain-text template.
            if (File.Exists(htmlTemplateFile))
            {
                // The logo and signature become attachments with fixed ContentIds, so the HTML
                // body can refer to them by those ids.
                if (File.Exists(logoFile))
                {
                    var logoAttachment = new Attachment(logoFile, StringTable.ReadString(58073));
                    logoAttachment.ContentId = StringTable.ReadString(58094);
                    logoAttachment.Name = StringTable.ReadString(58119);
                    email.Attachments.Add(logoAttachment);
                }
                if (File.Exists(signatureFile))
                {
                    var signatureAttachment = new Attachment(signatureFile, StringTable.ReadString(58073));
                    signatureAttachment.ContentId = StringTable.ReadString(58136);
                    signatureAttachment.Name = StringTable.ReadString(58167);
                    email.Attachments.Add(signatureAttachment);
                }
                // The template is read one line at a time, and each placeholder is replaced on the
                // line where it occurs.
                var sb = new StringBuilder();
                var objectReader = new StreamReader(htmlTemplateFile);
                try
                {
                    while (!objectReader.EndOfStream)
                    {
                        var line = objectReader.ReadLine();
                        string replacement;
                        if (line.IndexOf(StringTable.ReadString(58027)) >= 0)
                        {
                            line = line.Replace(StringTable.ReadString(58027), Convert.ToString(DestinationPath));
                        }
                        // The logo placeholder gets markup built from the footer text only when
                        // the logo file exists; otherwise it is replaced with nothing, so the body
                        // never points to an attachment that was not added.
                        if (line.IndexOf(StringTable.ReadString(58190)) >= 0)
                        {
                            if (File.Exists(logoFile))
                            {
                                replacement = string.Format(StringTable.ReadString(58211), emailFooterHtml, StringTable.ReadString(58270));
                            }
                            else
                            {
                                replacement = string.Empty;
                            }
                            line = line.Replace(StringTable.ReadString(58190), replacement);
                        }
                        if (line.IndexOf(StringTable.ReadString(58052)) >= 0)
                        {
                            line = line.Replace(StringTable.ReadString(58052), emailFooterHtml);
                        }
                        // The signature placeholder follows the same rule: markup when the
                        // signature file exists, nothing when it does not.
                        if (line.IndexOf(StringTable.ReadString(58275)) >= 0)
                        {
                            if (File.Exists(signatureFile))
                            {
                                replacement = StringTable.ReadString(58302);
                            }
                            else
                            {
                                replacement = string.Empty;
                            }
                            line = line.Replace(StringTable.ReadString(58275), replacement);
                        }
                        // When a trimmed line contains the marker, a fixed block of eight lines is
                        // written before that line, and the line itself is still written after it.
                        if (line.Trim().IndexOf(StringTable.ReadString(58393)) >= 0)
                        {
                            sb.AppendLine(StringTable.ReadString(58408));
                            sb.AppendLine(StringTable.ReadString(58417));
                            sb.AppendLine(StringTable.ReadString(58408));
                            sb.AppendLine(StringTable.ReadString(58769));
                            sb.AppendLine(StringTable.ReadString(58408));
                            sb.AppendLine(StringTable.ReadString(59167));
                            sb.AppendLine(StringTable.ReadString(58408));
                            sb.AppendLine(StringTable.ReadString(59621));
                        }
                        sb.AppendLine(line);
                    }
                }
                finally
                {
                    // The reader is disposed in finally so that the template file is released even
                    // if reading throws partway through.
                    if (objectReader != null) ((IDisposable)objectReader).Dispose();
                }
                email.IsBodyHtml = true;
                email.Body = sb.ToString();
            }
            else
            {
                // Without an HTML template the body is plain text, taken from the plain-text
                // template or from built-in text.
                email.IsBodyHtml = false;
                if (File.Exists(plainTextTemplateFile))
                {
                    var content = new StringBuilder();
                    var objReader = new StreamReader(plainTextTemplateFile);
                    try
                    {
                        while (!objReader.EndOfStream)
                        {
                            var line = objReader.ReadLine();
                            if (line.IndexOf(StringTable.ReadString(58027)) >= 0)
                            {
                                line = line.Replace(StringTable.ReadString(58027), Convert.ToString(DestinationPath));
                            }
                            // In plain text both the logo placeholder and the footer placeholder
                            // become the footer text, and the signature placeholder is simply
                            // removed.
                            if (line.IndexOf(StringTable.ReadString(58190)) >= 0)
                            {
                                line = line.Replace(StringTable.ReadString(58190), emailFooterHtml);
                            }
                            if (line.IndexOf(StringTable.ReadString(58052)) >= 0)
                            {
                                line = line.Replace(StringTable.ReadString(58052), emailFooterHtml);
                            }
                            if (line.IndexOf(StringTable.ReadString(58275)) >= 0)
                            {
                                line = line.Replace(StringTable.ReadString(58275), string.Empty);
                            }
                            content.AppendLine(line);
                        }
                    }
                    finally
                    {
                        if (objReader != null) ((IDisposable)objReader).Dispose();
                    }
                    // Four fixed paragraphs separated by blank lines follow the template text.
                    content.AppendLine(string.Empty);
                    content.AppendLine(StringTable.ReadString(60083));
                    content.AppendLine(string.Empty);
                    content.AppendLine(StringTable.ReadString(60343));
                    content.AppendLine(string.Empty);
                    content.AppendLine(StringTable.ReadString(60661));
                    content.AppendLine(string.Empty);
                    content.AppendLine(StringTable.ReadString(61027));
                    email.Body = content.ToString();
                }
                else
                {
                    // With no template at all, the body is one fixed opening line followed by the
                    // same four paragraphs, each separated by a blank line.
                    email.Body = string.Concat(new string[]
                    {
                        StringTable.ReadString(61409),
                        Environment.NewLine,
                        Environment.NewLine,
                        StringTable.ReadString(60083),
                        Environment.NewLine,
                        Environment.NewLine,
                        StringTable.ReadString(60343),
                        Environment.NewLine,
                        Environment.NewLine,
                        StringTable.ReadString(60661),
                        Environment.NewLine,
                        Environment.NewLine,
                        StringTable.ReadString(61027)
                    });
                }
            }
            // The subject is set last because the edited subject from above must be the one used.
            email.Subject = emailSubject;
            // The invalid-certificate prompt flag is turned on just before the SMTP send.
            PelvoNo.Constants.Globals.InvalidCertificatePromptEnabled = true;
            try
            {
                // The popup and the activity log entry are only reached when SMTPSendMail returns
                // without throwing.
                momentumTools.SMTPSendMail(email);
                ShowPopup(StringTable.ReadString(61468), StringTable.ReadString(61517), PopupNotificationType.EmailSent, EmbeddedData.ReadInt(20644));
                var dbx = database;
                // The log entry joins patient ID, name, birth date, sender address and
                // currentStatus with one separator string.
                var activityDetails = new string[]
                {
                    PatientId,
                    StringTable.ReadString(7794),
                    PatientName,
                    StringTable.ReadString(7794),
                    Convert.ToString(PatientBirthDate),
                    StringTable.ReadString(7794),
                    Settings.Default.EmailFromAddress,
                    StringTable.ReadString(7794),
                    currentStatus
                };
                dbx.LogActivity(DBUtils.ActivityAction.EmailData, string.Concat(activityDetails));
            }
            catch (Exception ex)
            {
                // A send failure is shown to the user but does not stop the cleanup that follows;
                // the inner exception's message is added when there is one.
                if (ex.InnerException != null)
                {
                    var res = MessageBox.Show(string.Concat(StringTable.ReadString(61596), ex.Message, StringTable.ReadString(13295), ex.InnerException.Message));
                }
                else
                {
                    MessageBox.Show(string.Concat(StringTable.ReadString(61596), ex.Message));
                }
            }
            Application.DoEvents();
            // Disposing the message also disposes its attachments, which releases the open
            // attachment files before they are deleted below.
            email.Dispose();
            try
            {
                // File.Delete does not throw for a missing file, so this is also harmless when a
                // custom layout meant that no report was exported.
                File.Delete(reportFileName);
            }
            catch (Exception ex)
            {
                var res = MessageBox.Show(string.Concat(StringTable.ReadString(61633), reportFileName, StringTable.ReadString(13295), ex.Message));
            }
            // The layout copy only exists when a layout file was found, so its existence is
            // checked before deleting it.
            if (File.Exists(layoutCopyFileName))
            {
                try
                {
                    File.Delete(layoutCopyFileName);
                }
                catch (Exception ex)
                {
                    var res = MessageBox.Show(string.Concat(StringTable.ReadString(61633), layoutCopyFileName, StringTable.ReadString(13295), ex.Message));
                }
            }
            // The attachment is always deleted last; any failure only shows a message, because
            // nothing is left to clean up after it.
            try
            {
                File.Delete(attachmentFileName);
            }
            catch (Exception ex)
            {
                var res = MessageBox.Show(string.Concat(StringTable.ReadString(61633), attachmentFileName, StringTable.ReadString(13295), ex.Message));
            }
        }
    }
}
