/*
 * Reads an HL7 text file for the message date and patient details, builds a one-line call-stack
 * string, and sends mail through SMTP either synchronously or asynchronously. Both send paths set
 * up the client from the same instance fields for host, port, TLS and login. The asynchronous path
 * hands the client to OnSendCompleted, which disposes it and logs the outcome together with a
 * summary of the message passed as user state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Net.Mail;
using System.ComponentModel;

namespace PelvoNo
{
    using Logging;

    public partial class MomentumTools
    {
        // HL7 lines read by ParseHL7File: at most this many lines, a 3-character segment ID, the
        // message date in MSH-7 and the patient in PID (IDs PID-2..4, name PID-5, birth date
        // PID-7, sex PID-8), counted in '|'-separated fields from the segment ID at 0.
        private const int MAX_HL7_MESSAGES_TO_PARSE = 1000;
        private const int HL7_MSH_ID_SIZE = 3;
        private const string MODALITY_CTMIS_CODE = "MSH";
        private const string MODALITY_RADIS_CODE = "PID";
        private const int HL7_MSH_ID_DATE_ID = 6;
        private const int HL7_MSH_ID_PATID1 = 2;
        private const int HL7_MSH_ID_PATID2 = 3;
        private const int HL7_MSH_ID_PATID3 = 4;
        private const int HL7_MSH_ID_NAME = 5;
        private const int HL7_MSH_ID_DOB = 7;
        private const int HL7_MSH_ID_SEX = 8;
        /// <summary>
        /// Minimum field count a PID line must split into so that index HL7_MSH_ID_SEX (8) exists.
        /// </summary>
        private const int HL7_MSH_ID_NUM_ID = 9;
        /// <summary>
        /// Initial StringBuilder capacity only; the builder grows past it for deep stacks.
        /// </summary>
        private const int STACKTRACE_DEFAULT_SIZE = 1024;

        #region Methods

        /// <summary>
        /// Returns true only when both an MSH date and a PID patient line are found. A missing file
        /// leaves every output empty. If one segment type repeats before the other is found, the
        /// later line overwrites the earlier values.
        /// </summary>
        public static bool ParseHL7File(string HL7File, out string PatID1,
                                       out string PatID2, out string PatID3,
                                       out string PatName, out string PatDoB,
                                       out string PatSex, out string StudyDate)
        {
            bool Result = false;

            // start assuming failure
            PatID1 = string.Empty;
            PatID2 = string.Empty;
            PatID3 = string.Empty;
            PatName = string.Empty;
            PatDoB = string.Empty;
            PatSex = string.Empty;
            StudyDate = string.Empty;

            if (true == File.Exists(HL7File))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(HL7File))
                    {
                        bool StudyDateParsed = false;
                        bool PatientInfoParsed = false;
                        int ParseAttemptCount = 0;  // guard against an endless input

                        // Stops at end of file, after MAX_HL7_MESSAGES_TO_PARSE lines, or as soon
                        // as both segments have been read, so later messages in the file are
                        // ignored.
                        while (false == sr.EndOfStream &&
                               ParseAttemptCount < MAX_HL7_MESSAGES_TO_PARSE &&
                               false == (StudyDateParsed && PatientInfoParsed))
                        {
                            string lr = sr.ReadLine();
                            // Blank and short lines count toward the limit too, so 1000 blank
                            // lines end the scan.
                            ParseAttemptCount++; // count every line read

                            if (false == String.IsNullOrEmpty(lr))
                            {
                                if (false == String.IsNullOrWhiteSpace(lr))
                                {
                                    // Lines shorter than a segment ID are skipped rather than
                                    // letting Substring throw.
                                    if (lr.Length >= HL7_MSH_ID_SIZE)
                                    {
                                        string SegmentId = lr.Substring(0, HL7_MSH_ID_SIZE);

                                        if (SegmentId == MODALITY_CTMIS_CODE)
                                        {
                                            string[] fs = lr.Split('|');
                                            // Needs at least 7 parts; for example
                                            // "MSH|a|b|c|d|e|X" splits into 7 and fs[6] is "X". A
                                            // shorter MSH line is ignored and the loop keeps
                                            // looking.
                                            if (fs.Count() > HL7_MSH_ID_DATE_ID)
                                            {
                                                StudyDate = fs[HL7_MSH_ID_DATE_ID];
                                                StudyDateParsed = true;
                                            }
                                        }
                                        else if (SegmentId == MODALITY_RADIS_CODE)
                                        {
                                            string[] fs = lr.Split('|');
                                            // Needs at least 9 parts so that fs[8] is valid; for
                                            // example "PID|1|A|B|C|N|x|D|S" gives PatID1 "A",
                                            // PatName "N", PatDoB "D" and PatSex "S".
                                            if (fs.Count() >= HL7_MSH_ID_NUM_ID)
                                            {
                                                PatID1 = fs[HL7_MSH_ID_PATID1];
                                                PatID2 = fs[HL7_MSH_ID_PATID2];
                                                PatID3 = fs[HL7_MSH_ID_PATID3];
                                                PatName = fs[HL7_MSH_ID_NAME];
                                                PatDoB = fs[HL7_MSH_ID_DOB];
                                                PatSex = fs[HL7_MSH_ID_SEX];
                                                PatientInfoParsed = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        Result = StudyDateParsed && PatientInfoParsed;
                    }
                }
                catch
                {
                    // Any read or split failure gives false, but outputs assigned before the
                    // failure keep their values.
                    Result = false;
                }
            }

            return Result;
        }

        /// <summary>
        /// The first frame is this method itself. Each frame is appended as TypeName.MethodName
        /// with no separator between frames, and without the namespace.
        /// </summary>
        public static string StackTraceToString() 
        {
            var sb = new StringBuilder(STACKTRACE_DEFAULT_SIZE);
            var st = new StackTrace();

            var frames = st.GetFrames();
            for (int i = 0; i < frames.Length; ++i)
            {
                var m = frames[i].GetMethod();
                // Methods without a declaring type, such as dynamic methods, come out as ".Name".
                sb.Append(String.Format("{0}.{1}", m.DeclaringType != null ? m.DeclaringType.Name : string.Empty, m.Name));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Blocks until the server accepts or rejects the message. Send exceptions reach the
        /// caller, and the client is disposed either way.
        /// </summary>
        public void SMTPSendMail(MailMessage msg)
        {
            using (SmtpClient mc = new SmtpClient())
            {
                mc.Host = m_SMTP_ServerHost;
                mc.Port = m_SMTP_Port;
                mc.UseDefaultCredentials = false;
                mc.DeliveryMethod = SmtpDeliveryMethod.Network;
                mc.EnableSsl = m_SMTP_TLS;
                mc.Credentials = new System.Net.NetworkCredential(m_Mail_Login, m_Mail_Pass);
                mc.Send(msg);
            }
        }

        /// <summary>
        /// On success the client is not disposed here; OnSendCompleted does that. If setup or
        /// SendAsync throws, the client is disposed at once and the exception is rethrown.
        /// </summary>
        public void SMTPSendMailAsync(MailMessage msg)
        {
            SmtpClient mc = new SmtpClient();
            try
            {
                mc.Host = m_SMTP_ServerHost;
                mc.Port = m_SMTP_Port;
                mc.UseDefaultCredentials = false;
                mc.DeliveryMethod = SmtpDeliveryMethod.Network;
                mc.EnableSsl = m_SMTP_TLS;
                mc.Credentials = new System.Net.NetworkCredential(m_Mail_Login, m_Mail_Pass);
                mc.SendCompleted += new SendCompletedEventHandler(OnSendCompleted);
                // The second argument becomes ea.UserState in OnSendCompleted, which reads it to
                // build the log summary.
                mc.SendAsync(msg, msg.Copy<MailMessage>());
            }
            catch
            {
                mc.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Runs when an asynchronous send finishes. It disposes the sending client first, then logs
        /// only when the user state is a MailMessage.
        /// </summary>
        private void OnSendCompleted(object EventSender, AsyncCompletedEventArgs ea)
        {
            (EventSender as SmtpClient)?.Dispose();

            if (ea.UserState is MailMessage msg)
            {
                string[] ss = new string[11];
                ss[0] = @"From: ";
                ss[1] = msg.From?.ToString();
                ss[2] = @" To: ";
                ss[3] = msg.To?.ToString();
                ss[4] = @" Subject: ";
                ss[5] = msg.Subject;
                ss[6] = @" [has ";
                ss[7] = msg.Attachments.Count.ToString();
                ss[8] = @" attachments. Specifically ";
                // Lists at most 11 attachment names, while ss[7] still shows the full count.
                ss[9] = string.Join(", ", msg.Attachments.Take(11).Select(x => x.Name));
                ss[10] = "]";

                string MsgInfo = string.Concat(ss);
                string s;
                LogLevel Lvl;

                // An error takes precedence over cancellation; only when neither is set is the
                // send logged as successful at Info level.
                if (ea.Error != null)
                {
                    Lvl = LogLevel.Error;
                    s = $"MomentumTools::OnSmtpSendCompleted: Completed asynchronous SMTP send, but returned with an error: {ea.Error.Message}";
                    if (ea.Error.InnerException != null)
                        s = $"{s}: {ea.Error.InnerException.Message}";
                }
                else if (ea.Cancelled == true)
                {
                    Lvl = LogLevel.Warning;
                    s = @"MomentumTools::OnSmtpSendCompleted: Completed asynchronous SMTP send, but the operation was cancelled.";
                }
                else
                {
                    Lvl = LogLevel.Info;
                    s = @"MomentumTools::OnSmtpSendCompleted: Completed asynchronous SMTP send ok.";
                }
                // The summary begins with "From: " and is appended with no space after the status
                // text.
                s = $"{s}{MsgInfo}";

                // The same text is passed for both message arguments, and the exception, if any,
                // is attached.
                Log(new MomLogLine(Lvl, s, s, @"PelvoNo", ea.Error));
            }
        }
        #endregion Methods
    }
}
