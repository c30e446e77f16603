using System.Windows.Forms;
using PelvoNo.Licensing;

namespace PelvoNo.Strings
{
    /// <summary>
    /// The viewer's status texts of an unpaid or expired licence and of databases it cannot reach.
    /// </summary>
    public static class Strings
    {
        public const string BulletPoint = "\u2022 ", CannotReceiveStudies = "Studies cannot be received.",
            CannotReceiveWorklists = "Worklists cannot be received.", CannotSetActiveRefreshOption = "The active refresh option cannot be set.",
            DefaultDatabaseCannotBeAccessed = "The default database cannot be accessed.", MergeDatabaseCannotBeAccessed = "The merge database cannot be accessed.",
            ExpiredLicenseCannotUpdateProfile = "The licence has expired: the profile cannot be updated.",
            ExpiredLicenseCannotUpload = "The licence has expired: studies cannot be uploaded.",
            ExpiredPaymentMethodCannotUpload = "The payment method has expired: studies cannot be uploaded.",
            UploadingPaymentFailed = "The payment failed: studies cannot be uploaded.",
            WindowsInfoNoAccess = "The system information cannot be read.";
    }
}

namespace PelvoNo
{
    /// <summary>
    /// A message box owned by a window (none when null).
    /// </summary>
    public static class MsgBox
    {
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon,
            MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon, defaultButton);
        }
    }

    public static class ObmelorMDPHelper
    {
        /// <summary>
        /// True when the licence carries the EHR agent's key and secret (its e-mail and user key).
        /// </summary>
        public static bool IsConfigured()
        {
            return !string.IsNullOrEmpty(CryptoLicenseTools.license?.email) && !string.IsNullOrEmpty(CryptoLicenseTools.license?.user_key);
        }
    }
}
