using System.Windows.Forms;

namespace MomentumControlPanel
{
    public partial class ControlPanelMainForm : Form
    {
        /// <summary>
        /// The default export folder computed in the constructor, shown in the box that the export
        /// folder's browse button (SyncExportPath) fills. The archive, PDF report and activity log
        /// defaults have no box of their own on this form: the boxes of those names hold the HL7
        /// header values (ApplyMessageOptions), and the activity log's folder is the advanced
        /// dialog's, with its own default.
        /// </summary>
        private void InitializeDefaultPaths()
        {
            exportPathTextBox.Text = m_DefaultExportPath;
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
