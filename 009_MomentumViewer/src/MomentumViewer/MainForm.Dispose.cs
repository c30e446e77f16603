/*
 * Belongs to the main form and covers three jobs: a logging helper that checks `databasePassword`
 * and an entry path before reporting, a subscription link handler, and disposal.
 * `TryWriteLogEntry` returns a flag read from embedded data, and which flag depends on the branch
 * taken.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using PelvoNo.Logging;
using Singletons;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        private bool TryWriteLogEntry(string entryName)
        {
            string header = StringTable.ReadString(68331);
            // A null or empty password, or one that `Holder0273` rejects, skips to the general log
            // message below.
            if (!String.IsNullOrEmpty(databasePassword))
            {
                if (Holder0273.Invoke(databasePassword))
                {
                    string entryPath = InstanceHolder18.Invoke(databasePassword, StringTable.ReadString(32973), entryName);
                    // If `Holder0902` accepts the path, the method returns without logging;
                    // otherwise the header and path are logged first.
                    if (Holder0902.Invoke(entryPath))
                    {
                        return EmbeddedData.ReadInt(21856) != 0;
                    }
                    LogUtils.Instance.Write((LogLevel)EmbeddedData.ReadInt(21816),
                                                 InstanceHolder18.Invoke(header, StringTable.ReadString(68370), entryPath));
                    return EmbeddedData.ReadInt(21820) != 0;
                }
            }
            int level = EmbeddedData.ReadInt(21824);
            // Array size and slot indices come from embedded data, and five slots are filled.
            string[] parts = StringArrayFactory.CreateStringArray(EmbeddedData.ReadInt(21828));
            parts[EmbeddedData.ReadInt(21832)] = header;
            parts[EmbeddedData.ReadInt(21836)] = StringTable.ReadString(68417);
            parts[EmbeddedData.ReadInt(21840)] = SingletonHolder1252.Invoke();
            parts[EmbeddedData.ReadInt(21844)] = StringTable.ReadString(68480);
            parts[EmbeddedData.ReadInt(21848)] = entryName;
            LogUtils.Instance.Write((LogLevel)level, SingletonHolder1072.Invoke(parts));

            return EmbeddedData.ReadInt(21852) != 0;
        }

        private void HandleSubscriptionLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The click does nothing unless one of the two subscription flags is set.
            if (m_SubPaymentFailure || m_SubPaymentMethodInvalid)
            {
                Process.Start(StringTable.ReadString(62453), StringTable.ReadString(68529));
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Components are released only on explicit disposal, not on the finalizer path.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
