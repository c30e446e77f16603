/*
 * Loads the shared configuration and copies its values into the application's default settings,
 * then shows an error box if anything fails. Most text values are copied only when non-empty, so
 * missing entries keep whatever the settings already hold. Paired values, such as an address and
 * its id or the four window bounds, are copied only together. A few values are copied
 * unconditionally, and a zero SMTP port is replaced by a fallback chosen by the SSL flag.
 */
using PelvoNo;
using Singletons;
using System;
using System.Security;
using System.Windows.Forms;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        private void LoadFormSettings()
        {
            // This form serves only as the owner of the error message box in the catch block; its
            // visibility, window state and start position come from embedded integers.
            Form startupForm = new Form();

            startupForm.Visible = EmbeddedData.ReadInt(17776) != 0;
            startupForm.WindowState = (FormWindowState)EmbeddedData.ReadInt(17780);
            startupForm.StartPosition = (FormStartPosition)EmbeddedData.ReadInt(17784);

            try
            {
                CommonConfigManager config = this.configManager;
                var settings = Properties.Settings.Default;

                // Must run before any config.Config member is read, since every value below comes
                // from what it loaded.
                config.LoadConfig();

                if (!String.IsNullOrEmpty(config.Config.DBHost))
                {
                    settings.DB_Address = config.Config.DBHost;
                }

                if (!String.IsNullOrEmpty(config.Config.IPServerMachineName))
                {
                    settings.IPServerMachineName = config.Config.IPServerMachineName;
                }

                if (!String.IsNullOrEmpty(config.Config.HospitalNumericPrefix))
                {
                    settings.HospitalNumericPrefix = config.Config.HospitalNumericPrefix;
                }

                if (!String.IsNullOrEmpty(config.Config.DeviceCode))
                {
                    settings.DeviceCode = config.Config.DeviceCode;
                }

                if (!String.IsNullOrEmpty(config.Config.ServiceAddress))
                {
                    settings.ServiceAddress = config.Config.ServiceAddress;
                }

                // Runs after the database, IP server, prefix, device code and service address
                // values are in settings, so it sees those values but not the host, archive or
                // mail values set below.
                LoadConnectionSettings();

                if (!String.IsNullOrEmpty(config.Config.HostAddress))
                {
                    // The host address is applied only with a non-empty host id; an address paired
                    // with Guid.Empty leaves both settings unchanged.
                    if (config.Config.HostId != Guid.Empty)
                    {
                        settings.HostAddress = config.Config.HostAddress;
                        settings.HostId = config.Config.HostId;
                    }
                }

                // Same rule as the host: the archive address and id are copied together or not at
                // all.
                if (!String.IsNullOrEmpty(config.Config.ArchiveAddress) && config.Config.ArchiveId != Guid.Empty)
                {
                    settings.ArchiveAddress = config.Config.ArchiveAddress;
                    settings.ArchiveId = config.Config.ArchiveId;
                }

                if (!String.IsNullOrEmpty(config.Config.SMTPHost))
                {
                    settings.SMTPServer = config.Config.SMTPHost;
                }

                if (!String.IsNullOrEmpty(config.Config.SenderEmail))
                {
                    settings.EmailAddress = config.Config.SenderEmail;
                }

                if (!String.IsNullOrEmpty(config.Config.MailPassEncrypted))
                {
                    // The stored string is kept in settings unchanged, then passed through a
                    // SecureString and back to plain text for momentumTools. The finally block
                    // disposes the SecureString even if the conversion throws.
                    settings.EmailPass = config.Config.MailPassEncrypted;

                    SecureString securePwd = MomentumTools.ConvertToSecureString(settings.EmailPass);
                    try
                    {
                        momentumTools.m_Mail_Pass = MomentumTools.ConvertToUnsecureString(securePwd);
                    }
                    finally
                    {
                        if (securePwd != null)
                        {
                            securePwd.Dispose();
                        }
                    }
                }

                if (!String.IsNullOrEmpty(config.Config.NotificationName))
                {
                    settings.NotificationName = config.Config.NotificationName;
                }

                // Unlike the string values, the port and SSL flag are always copied. For example,
                // a port of 0 with EnableSSL true takes the embedded value at 17792; with
                // EnableSSL false it takes the one at 17788.
                settings.SSLPort = config.Config.SMTPPort;
                settings.EnableSSL = config.Config.SMTPSSL;

                if (settings.SSLPort == 0)
                {
                    settings.SSLPort = settings.EnableSSL ? EmbeddedData.ReadInt(17792) : EmbeddedData.ReadInt(17788);
                }

                if (!String.IsNullOrEmpty(config.Config.ViewerNetworkAddress))
                {
                    settings.ViewerNetworkAddress = config.Config.ViewerNetworkAddress;
                }

                // The port is copied only when it is non-null and its length exceeds an embedded
                // minimum; otherwise the current setting stays.
                if (config.Config.ViewerNetworkPort != null)
                {
                    if (config.Config.ViewerNetworkPort.Length > EmbeddedData.ReadInt(17796))
                    {
                        settings.ViewerNetworkPort = config.Config.ViewerNetworkPort;
                    }
                }

                if (!String.IsNullOrEmpty(config.Config.VideoPath))
                {
                    settings.VideoPath = config.Config.VideoPath;
                }

                // Copied unconditionally, so the configured value always replaces the current
                // setting.
                settings.VolumeControl = config.Config.VolumeControl;

                if (config.Config.RecordingTimeoutMinutes != null)
                {
                    if (config.Config.RecordingTimeoutMinutes.Length > EmbeddedData.ReadInt(17800))
                    {
                        settings.RecordingTimeoutMinutes = config.Config.RecordingTimeoutMinutes;
                    }
                }

                if (!String.IsNullOrEmpty(config.Config.ExportPath))
                {
                    settings.ExportPath = config.Config.ExportPath;
                }

                // Position and size are copied as a group only when both width and height exceed
                // their embedded minimums, so a position is never applied without a matching size.
                if (config.Config.WindowWidth > EmbeddedData.ReadInt(17804))
                {
                    if (config.Config.WindowHeight > EmbeddedData.ReadInt(17808))
                    {
                        settings.WindowLeft = config.Config.WindowLeft;
                        settings.WindowTop = config.Config.WindowTop;
                        settings.WindowWidth = config.Config.WindowWidth;
                        settings.WindowHeight = config.Config.WindowHeight;
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception skips all remaining assignments, but values already written to
                // settings before the failure stay in place.
                MessageBox.Show(startupForm, string.Concat(StringTable.ReadString(47900), exception.Message));
            }
        }
    }
}
