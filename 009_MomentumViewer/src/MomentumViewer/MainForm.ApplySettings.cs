/*
 * Two async void form handlers: one locks parts of the UI and uploads to the cloud, or sends by
 * email when the helper reports no configuration and email images are enabled; the other processes
 * series once an export type is selected.
 */
using System;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Drawing.Printing;
using PelvoNo;
using System.ServiceModel;
using System.Security.Policy;
using System.Web.UI.WebControls;
using Newtonsoft.Json.Linq;
using static System.Net.Mime.MediaTypeNames;
using Newtonsoft.Json;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using System.Net.Mime;
using PelvoNo.Cloud;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        private async void ApplySettings()
        {
            if (PelvoNo.ObmelorMDPHelper.IsConfigured() == false && m_EmailImagesEnabled)
            {
                SendReportByEmail();
                return;
            }

            isLogExportRunning = true;
            actionButton3.Enabled = false;
            rotateMenuItem.Enabled = false;
            mainSplitter.Panel1.Enabled = false;

            // The flag and controls are restored only when the upload returns false; on success
            // they stay locked here.
            if (await UploadToCloudAsync() == false)
            {
                isLogExportRunning = false;
                actionButton3.Enabled = true;
                rotateMenuItem.Enabled = true;
                mainSplitter.Panel1.Enabled = true;
            }
        }

        private async void LoadForm()
        {
            // SelectedIndex is -1 when nothing is selected.
            if (ExportTypeBox.SelectedIndex < 0)
            {
                return;
            }

            await ProcessSeries();
        }
    }
}
