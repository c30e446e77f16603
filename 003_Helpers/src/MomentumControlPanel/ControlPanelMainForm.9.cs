using System.Windows.Forms;

namespace MomentumControlPanel
{
    public partial class ControlPanelMainForm : Form
    {
        /// <summary>
        /// The default folders computed in the constructor, shown in their text boxes.
        /// </summary>
        private void InitializeDefaultPaths()
        {
            exportPathTextBox2.Text = m_DefaultExportPath;
            archivePathTextBox.Text = m_DefaultArchivePath;
            pdfReportPathTextBox.Text = m_DefaultPDFReportPath;
            activityLogPathTextBox.Text = m_DefaultActivityLogPath;
        }

        /// <summary>
        /// The form's three feature flags that nothing else sets: saving (the Obmelor option's
        /// state), dirty (the option stays as it is) and busy (the shown ids are kept).
        /// </summary>
        private void ApplyFeatureFlags(bool saving, bool dirty, bool busy)
        {
            isSaving = saving;
            isDirty = dirty;
            isBusy = busy;
        }
    }
}
