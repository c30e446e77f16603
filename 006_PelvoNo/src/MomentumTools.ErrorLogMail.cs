/*
 * Builds and sends SMTP error-log emails, forwards log lines to a registered handler, reformats
 * caret-separated patient names, and redacts images. The mail path reads the instance's SMTP,
 * login and address settings, and any send failure is reported back through Log. Both
 * DeIdentifyImage overloads black out the rectangles their helper returns, then stamp the
 * configured logo file at m_EmailLogoRect.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Net.Mail;
using DICOMSharp.Data;
using Dicom;
using PelvoNo.Logging;

namespace PelvoNo
{
  public partial class MomentumTools
  {
    /// <summary>
    /// Returns quietly, without logging, when any SMTP or address setting is empty or the port is
    /// zero, so an unconfigured instance sends nothing.
    /// </summary>
    public void SendEmailedErrorLog(string logTitle, string logDesc, MomLog logToSend, bool bSevere)
    {
      if (string.IsNullOrEmpty(m_SMTP_ServerHost) ||
        m_SMTP_Port == 0 ||
          string.IsNullOrEmpty(m_Mail_Login) ||
          string.IsNullOrEmpty(m_Mail_Pass) ||
          string.IsNullOrEmpty(m_AdminSenderEmail) ||
            string.IsNullOrEmpty(m_AdminErrorLogAddrs))
      {
        return;
      }
      if (string.Equals(System.IO.Path.GetExtension(m_AdminErrorLogAddrs), "NO_RECIPIENTS"))
      {
        string strNoRecipients = "No recipients to send error log to";
        Log(new MomLogLine(LogLevel.Moderate, strNoRecipients, strNoRecipients, "Internal Error -1037", null));
        return;
      }
      // strCorp identifies the sender as machine name, comma-joined IP addresses and local time,
      // separated by " - ", with the institution appended when one is set.
      string[] astrCorp = new string[5];
      astrCorp[0] = Environment.MachineName;
      astrCorp[1] = " - ";
      astrCorp[2] = string.Join(", ", GetIPAddrs());
      astrCorp[3] = " - ";
      astrCorp[4] = DateTime.Now.ToString();
      string strCorp = string.Concat(astrCorp);
      if (!string.IsNullOrEmpty(m_InstitutionName))
      {
        strCorp = string.Concat(strCorp, " associated with Institution: ", m_InstitutionName);
      }
      string strSubject = "Non-Severe Error Log has arrived.";
      if (bSevere)
      {
        strSubject = string.Concat(strSubject, " Severe Error Log has arrived.");
      }
      // The subject ends with a trailing " , " after the machine details.
      string[] astrSubject = new string[6];
      astrSubject[0] = strSubject;
      astrSubject[1] = " ";
      astrSubject[2] = logTitle;
      astrSubject[3] = " , ";
      astrSubject[4] = strCorp;
      astrSubject[5] = " , ";
      strSubject = string.Concat(astrSubject);
      string strLogContents = logToSend.AsString(false);
      // The body is the description, a space and three line breaks, then the log's text from
      // AsString(false).
      string[] astrMsg = new string[6];
      astrMsg[0] = logDesc;
      astrMsg[1] = " ";
      astrMsg[2] = Environment.NewLine;
      astrMsg[3] = Environment.NewLine;
      astrMsg[4] = Environment.NewLine;
      astrMsg[5] = strLogContents;
      string strMsg = string.Concat(astrMsg);
      // Only exceptions raised while building the MailMessage or starting SMTPSendMailAsync reach
      // this catch.
      try
      {
        MailMessage nextMessage = new MailMessage(m_AdminSenderEmail, m_AdminErrorLogAddrs, strSubject, strMsg);
        SMTPSendMailAsync(nextMessage);
      }
      catch (Exception ex1)
      {
        // The logged message lists recipients, sender, login, server and port but leaves out
        // m_Mail_Pass.
        string[] astrMsg2 = new string[14]
        {
          "Problem sending email containing this : ",
          strCorp,
          " , to these: ",
          m_AdminErrorLogAddrs,
          ", Sender: ",
          m_AdminSenderEmail,
          ", Login: ",
          m_Mail_Login,
          ", Server: ",
          m_SMTP_ServerHost,
          ", Port: ",
          m_SMTP_Port.ToString(),
          " ",
          ex1.Message
        };
        string strMessageToLog = string.Concat(astrMsg2);
        if (ex1.InnerException != null)
        {
          // The inner message is appended with no separator.
          strMessageToLog = string.Concat(strMessageToLog, ex1.InnerException.Message);
        }
        Log(new MomLogLine(LogLevel.Moderate, strMessageToLog, strMessageToLog, "Internal Error -1037", ex1));
      }
    }

    public void Log(MomLogLine line)
    {
      // Copying the delegate to a local means a handler removed after the null check is not
      // invoked as null; with no handler the line is dropped.
      MomLogEventHandler handler = m_MomLogHandler;
      if (handler != null)
      {
        handler(line);
      }
    }

    /// <summary>
    /// A null name throws at Trim. For "DOE^JOHN^Q" the text is cut at the second caret, giving
    /// "DOE - JOHN", or "DOE[]-JOHN" when bContiguousFileName is true.
    /// </summary>
    public static string SanitizePatientName(string strPatName, bool bContiguousFileName = false)
    {
      string strPatientName = strPatName.Trim();
      if (!string.IsNullOrEmpty(strPatientName))
      {
        string strAcceptableChars;
        if (bContiguousFileName)
        {
          strAcceptableChars = "[]-";
        }
        else
        {
          strAcceptableChars = " - ";
        }
        int thisIndex = strPatientName.IndexOf('^');
        // A caret at index 0 is not treated as a separator, so such names fall through to the " -
        // " replacement branch.
        if (thisIndex > 0)
        {
          int secondCaret = strPatientName.IndexOf('^', thisIndex + 1);
          if (secondCaret > thisIndex)
          {
            strPatientName = strPatientName.Substring(0, secondCaret).Replace("^", strAcceptableChars);
          }
          else
          {
            // With one caret, "SMITH^ANN" becomes "SMITH - ANN".
            strPatientName = strPatName.Replace("^", strAcceptableChars);
          }
        }
        else if (bContiguousFileName)
        {
          thisIndex = strPatientName.IndexOf(" - ");
          if (thisIndex > 0)
          {
            strPatientName = strPatientName.Replace(" - ", strAcceptableChars);
          }
        }
      }
      return strPatientName;
    }

    /// <summary>
    /// Returns false only when no redaction rectangles are found; a missing or unsupported logo
    /// still returns true.
    /// </summary>
    public bool DeIdentifyImage(Image thisImage, DICOMData dicomData)
    {
      bool bRetVal = true;
      Rectangle[] arRectangles = GetRedactionRects(thisImage, dicomData);
      if (arRectangles != null)
      {
        // The logo is drawn after redaction so it sits on top of any blacked-out area it overlaps.
        Media.MediaUtils.RedactImage(thisImage, arRectangles, Color.Black);
        if (!string.IsNullOrEmpty(m_EmailLogoFile))
        {
          if (System.IO.File.Exists(m_EmailLogoFile))
          {
            string strLogoExtension = System.IO.Path.GetExtension(m_EmailLogoFile);
            // The extension test is case-sensitive, so only ".jpg", ".JPG", ".bmp" and ".BMP"
            // match and a name like "logo.Jpg" gets no logo.
            if (string.Equals(strLogoExtension, ".JPG") || string.Equals(strLogoExtension, ".jpg")
              || string.Equals(strLogoExtension, ".BMP") || string.Equals(strLogoExtension, ".bmp"))
            {
              Bitmap bitmap = new Bitmap(m_EmailLogoFile);
              try
              {
                // The nested finally blocks release the Graphics first and then the logo Bitmap,
                // even if DrawImage throws.
                Graphics g = Graphics.FromImage(thisImage);
                try
                {
                  g.DrawImage(bitmap, m_EmailLogoRect);
                }
                finally
                {
                  if (g != null)
                  {
                    g.Dispose();
                  }
                }
              }
              finally
              {
                bitmap.Dispose();
              }
            }
          }
        }
      }
      else
      {
        bRetVal = false;
        Trace.WriteLine(Constants.Constants.cstrMsgUnknownClass, "Internal Error -1241");
      }
      return bRetVal;
    }

    /// <summary>
    /// Same steps as the DICOMData overload, but rectangles come from the DicomFile helper and
    /// failure traces its own message.
    /// </summary>
    public bool DeIdentifyImage(Image thisImage, DicomFile dicomData)
    {
      bool bRetVal = true;
      Rectangle[] arRectangles = GetRedactionRectsForDicomFile(thisImage, dicomData);
      if (arRectangles != null)
      {
        Media.MediaUtils.RedactImage(thisImage, arRectangles, Color.Black);
        if (!string.IsNullOrEmpty(m_EmailLogoFile))
        {
          if (System.IO.File.Exists(m_EmailLogoFile))
          {
            string strLogoExtension = System.IO.Path.GetExtension(m_EmailLogoFile);
            if (string.Equals(strLogoExtension, ".JPG") || string.Equals(strLogoExtension, ".jpg")
              || string.Equals(strLogoExtension, ".BMP") || string.Equals(strLogoExtension, ".bmp"))
            {
              Bitmap bitmap = new Bitmap(m_EmailLogoFile);
              try
              {
                Graphics g = Graphics.FromImage(thisImage);
                try
                {
                  g.DrawImage(bitmap, m_EmailLogoRect);
                  // The finally blocks still dispose the Graphics and Bitmap before this value,
                  // always true here, is returned.
                  return bRetVal;
                }
                finally
                {
                  if (g != null)
                  {
                    g.Dispose();
                  }
                }
              }
              finally
              {
                if (bitmap != null)
                {
                  bitmap.Dispose();
                }
              }
            }
          }
        }
      }
      else
      {
        bRetVal = false;
        Trace.WriteLine("Unable to get redaction areas for DicomFile", "Internal Error -1241");
      }
      return bRetVal;
    }
  }
}
