/*
 * Shows a fixed-size dialog that displays the listen IP, port and AE title it is given, and closes
 * with DialogResult.OK from either the Ok button or the Enter key. The constructor builds the
 * labels first and then sets the window icon. Callers pass the values through initValues before
 * showing the form, because the value labels start with no text.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MomentumViewer
{
  public class UltrasoundSettingsForm : System.Windows.Forms.Form
  {
    #region Data Members

    /// <summary>
    /// Container for designer components, released in Dispose when it is not null.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label labelListenPortPrompt;
    private System.Windows.Forms.Label labelAETitlePrompt;
    private System.Windows.Forms.Label labelListenIP;
    private System.Windows.Forms.Label labelListenPort;
    private System.Windows.Forms.Label labelAETitle;

    private System.Windows.Forms.Label labelStorageCapturePrompt;
    private System.Windows.Forms.Label labelStorageCaptureScu;
    private System.Windows.Forms.Label labelStorageCaptureScp;

    private System.Windows.Forms.Label labelMppsPrompt;
    private System.Windows.Forms.Label labelMppsFrom;
    private System.Windows.Forms.Label labelMppsHost;
    private System.Windows.Forms.Label labelMppsPort;
    private System.Windows.Forms.Label labelMppsAe;

    private System.Windows.Forms.Label labelListenIpPrompt;
    private System.Windows.Forms.Button buttonOk;

    #endregion Data Members

    #region construction and destruction

    public UltrasoundSettingsForm()
    {
      InitializeComponent();
      SetFormClientIcon();
    }

    #endregion construction and destruction

    #region public methods
    /// <summary>
    /// set the window icon from the embedded resource
    /// </summary>
    private void SetFormClientIcon()
    {
      // The resource name must match the embedded resource path exactly. When it doesn't match,
      // the stream is null and the form keeps its default icon.
      System.IO.Stream clientIconStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(@"MomentumViewer.Resources.m_logo.ico");

      if (clientIconStream != null)
      {
        System.Drawing.Icon windowsIcon = new System.Drawing.Icon(clientIconStream);

        this.Icon = windowsIcon;
      }
    }

    /// <summary>
    /// set the screen values prior to a show
    /// </summary>
    public void initValues(string strListenIP, string strListenHost, string strListenPort, string strAETitle)
    {
      // A null host shows only the IP.
      if (strListenHost != null)
      {
        if (strListenHost.Length > 15)
        {
          labelListenIP.Text = strListenIP + " (Host is " + strListenHost + ")";
        }
        else
        {
          labelListenIP.Text = strListenIP;
        }
      }
      else
      {
        labelListenIP.Text = strListenIP;
      }

      // Port and title are shown exactly as passed, with no formatting or checks.
      labelListenPort.Text = strListenPort;
      labelAETitle.Text = strAETitle;
    }

    #endregion public methods

    #region private methods

    // catch Enter key in the form
    private void keyPressHandler(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      // test for enter
      if (e.KeyValue == (char)Keys.Enter)
      {
        // return true
        this.DialogResult = System.Windows.Forms.DialogResult.OK;
      }

      // Setting DialogResult closes a modally shown form, so Enter behaves like the Ok button.
      // Other keys are ignored.
      return;
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      // Managed components are released only on an explicit Dispose, not during finalization.
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      // The base form always runs its own cleanup, whatever the value of disposing.
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.labelStorageCapturePrompt = new System.Windows.Forms.Label();
      this.labelStorageCaptureScu = new System.Windows.Forms.Label();
      this.labelListenPortPrompt = new System.Windows.Forms.Label();
      this.labelListenPort = new System.Windows.Forms.Label();
      this.labelAETitlePrompt = new System.Windows.Forms.Label();
      this.labelAETitle = new System.Windows.Forms.Label();
      this.labelStorageCaptureScp = new System.Windows.Forms.Label();
      this.labelListenIpPrompt = new System.Windows.Forms.Label();
      this.labelListenIP = new System.Windows.Forms.Label();
      this.labelMppsPrompt = new System.Windows.Forms.Label();
      this.labelMppsFrom = new System.Windows.Forms.Label();
      this.labelMppsHost = new System.Windows.Forms.Label();
      this.labelMppsPort = new System.Windows.Forms.Label();
      this.labelMppsAe = new System.Windows.Forms.Label();
      this.buttonOk = new System.Windows.Forms.Button();
      this.SuspendLayout();
      //
      // labelStorageCapturePrompt
      //
      this.labelStorageCapturePrompt.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                      | System.Windows.Forms.AnchorStyles.Right)));
      this.labelStorageCapturePrompt.BackColor = System.Drawing.Color.Transparent;
      this.labelStorageCapturePrompt.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.labelStorageCapturePrompt.Location = new System.Drawing.Point(16, 16);
      this.labelStorageCapturePrompt.Name = "labelStorageCapturePrompt";
      this.labelStorageCapturePrompt.Size = new System.Drawing.Size(364, 16);
      this.labelStorageCapturePrompt.TabIndex = 5;
      this.labelStorageCapturePrompt.Text = "Storage Capture Service Settings:";
      //
      // labelStorageCaptureScu
      //
      this.labelStorageCaptureScu.BackColor = System.Drawing.Color.Transparent;
      this.labelStorageCaptureScu.Location = new System.Drawing.Point(16, 32);
      this.labelStorageCaptureScu.Name = "labelStorageCaptureScu";
      this.labelStorageCaptureScu.Size = new System.Drawing.Size(64, 16);
      this.labelStorageCaptureScu.TabIndex = 6;
      this.labelStorageCaptureScu.Text = "SCU:";
      //
      // labelListenPortPrompt
      //
      this.labelListenPortPrompt.BackColor = System.Drawing.Color.Transparent;
      this.labelListenPortPrompt.Location = new System.Drawing.Point(136, 64);
      this.labelListenPortPrompt.Name = "labelListenPortPrompt";
      this.labelListenPortPrompt.Size = new System.Drawing.Size(72, 16);
      this.labelListenPortPrompt.TabIndex = 9;
      this.labelListenPortPrompt.Text = "Listen Port:";
      //
      // labelListenPort
      //
      this.labelListenPort.BackColor = System.Drawing.Color.Transparent;
      this.labelListenPort.Location = new System.Drawing.Point(216, 64);
      this.labelListenPort.Name = "labelListenPort";
      this.labelListenPort.Size = new System.Drawing.Size(160, 16);
      this.labelListenPort.TabIndex = 11;
      //
      // labelAETitlePrompt
      //
      this.labelAETitlePrompt.BackColor = System.Drawing.Color.Transparent;
      this.labelAETitlePrompt.Location = new System.Drawing.Point(136, 48);
      this.labelAETitlePrompt.Name = "labelAETitlePrompt";
      this.labelAETitlePrompt.Size = new System.Drawing.Size(72, 16);
      this.labelAETitlePrompt.TabIndex = 5;
      this.labelAETitlePrompt.Text = "AE Title:";
      //
      // labelAETitle
      //
      this.labelAETitle.BackColor = System.Drawing.Color.Transparent;
      this.labelAETitle.Location = new System.Drawing.Point(216, 48);
      this.labelAETitle.Name = "labelAETitle";
      this.labelAETitle.Size = new System.Drawing.Size(160, 16);
      this.labelAETitle.TabIndex = 7;
      //
      // labelStorageCaptureScp
      //
      this.labelStorageCaptureScp.BackColor = System.Drawing.Color.Transparent;
      this.labelStorageCaptureScp.Location = new System.Drawing.Point(16, 144);
      this.labelStorageCaptureScp.Name = "labelStorageCaptureScp";
      this.labelStorageCaptureScp.Size = new System.Drawing.Size(64, 16);
      this.labelStorageCaptureScp.TabIndex = 8;
      this.labelStorageCaptureScp.Text = "SCP:";
      //
      // labelListenIpPrompt
      //
      this.labelListenIpPrompt.BackColor = System.Drawing.Color.Transparent;
      this.labelListenIpPrompt.Location = new System.Drawing.Point(136, 80);
      this.labelListenIpPrompt.Name = "labelListenIpPrompt";
      this.labelListenIpPrompt.Size = new System.Drawing.Size(72, 16);
      this.labelListenIpPrompt.TabIndex = 13;
      this.labelListenIpPrompt.Text = "Listen IP:";
      //
      // labelListenIP
      //
      this.labelListenIP.BackColor = System.Drawing.Color.Transparent;
      this.labelListenIP.Location = new System.Drawing.Point(216, 80);
      this.labelListenIP.Name = "labelListenIP";
      this.labelListenIP.Size = new System.Drawing.Size(160, 16);
      this.labelListenIP.TabIndex = 12;
      //
      // labelMppsPrompt
      //
      this.labelMppsPrompt.BackColor = System.Drawing.Color.Transparent;
      this.labelMppsPrompt.Location = new System.Drawing.Point(16, 112);
      this.labelMppsPrompt.Name = "label2";
      this.labelMppsPrompt.Size = new System.Drawing.Size(240, 16);
      this.labelMppsPrompt.TabIndex = 13;
      this.labelMppsPrompt.Text = "Modality Performed Procedure Settings:";
      //
      // labelMppsFrom
      //
      this.labelMppsFrom.BackColor = System.Drawing.Color.Transparent;
      this.labelMppsFrom.Location = new System.Drawing.Point(136, 128);
      this.labelMppsFrom.Name = "labelListenIP";
      this.labelMppsFrom.Size = new System.Drawing.Size(160, 16);
      this.labelMppsFrom.TabIndex = 12;
      //
      // labelMppsHost
      //
      this.labelMppsHost.BackColor = System.Drawing.Color.Transparent;
      this.labelMppsHost.Location = new System.Drawing.Point(136, 144);
      this.labelMppsHost.Name = "labelListenIP";
      this.labelMppsHost.Size = new System.Drawing.Size(160, 16);
      this.labelMppsHost.TabIndex = 12;
      //
      // labelMppsPort
      //
      this.labelMppsPort.BackColor = System.Drawing.Color.Transparent;
      this.labelMppsPort.Location = new System.Drawing.Point(136, 160);
      this.labelMppsPort.Name = "labelListenIP";
      this.labelMppsPort.Size = new System.Drawing.Size(160, 16);
      this.labelMppsPort.TabIndex = 12;
      //
      // labelMppsAe
      //
      this.labelMppsAe.BackColor = System.Drawing.Color.Transparent;
      this.labelMppsAe.Location = new System.Drawing.Point(136, 176);
      this.labelMppsAe.Name = "labelListenIP";
      this.labelMppsAe.Size = new System.Drawing.Size(160, 16);
      this.labelMppsAe.TabIndex = 12;
      //
      // buttonOk
      //
      this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.buttonOk.Location = new System.Drawing.Point(305, 210);
      this.buttonOk.Name = "buttonOk";
      this.buttonOk.Size = new System.Drawing.Size(75, 24);
      this.buttonOk.TabIndex = 0;
      this.buttonOk.Text = "Ok";
      //
      // UltrasoundSettingsForm
      //
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
      this.ClientSize = new System.Drawing.Size(394, 250);
      this.Controls.AddRange(new Control[]
      {
        this.labelStorageCapturePrompt,
        this.labelStorageCaptureScu,
        this.labelListenPortPrompt,
        this.labelListenPort,
        this.labelAETitlePrompt,
        this.labelAETitle,
        this.labelStorageCaptureScp,
        this.labelListenIpPrompt,
        this.labelListenIP,
        this.labelMppsPrompt,
        this.labelMppsFrom,
        this.labelMppsHost,
        this.labelMppsPort,
        this.labelMppsAe,
        this.buttonOk
      });
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "DeviceDefintionForm";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Listen Configuration Settings";
      this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.keyPressHandler);
      this.ResumeLayout(false);
    }
    #endregion Windows Form Designer generated code
    #endregion private methods
  }
}
