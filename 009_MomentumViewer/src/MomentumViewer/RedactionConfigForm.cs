/*
 * Shows a dialog for editing rectangles painted over a preview bitmap, plus an optional logo image
 * drawn on top of them. initConfig takes the preview image path, the header texts, the rectangles
 * and the logo file and rectangle. It fills the list box, caps the spinners at the image size and
 * shows the composed preview. Spinner changes are written either into the selected rectangle or,
 * while chkEditLogo is checked, into m_LogoRect, and each change redraws the preview by reloading
 * the image file, painting the rectangles with MediaUtils.RedactImage and then drawing the logo.
 * The public fields m_RedactionRects, m_LogoRect and m_LogoFile hold the edited values for the
 * caller once the dialog closes.
 */
using System;
using System.Windows.Forms;
using PelvoNo;
using System.Drawing;
using System.Linq;             // Any()
using System.IO;
using System.Collections.Generic;

namespace MomentumViewer
{
    public class RedactionConfigForm
    : System.Windows.Forms.Form
    {
        #region Component Designer generated code
        /// <summary>
        /// Designer layout: the three list items and the label texts set here are cleared by the
        /// constructor. The 9999 spinner maxima are replaced by initConfig. chkSolid starts
        /// Indeterminate, which still counts as Checked, so the first redraws paint black.
        /// </summary>
        private void InitializeComponent()
        {
            #region Variable Assignments
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.btnRemoveLogo = new System.Windows.Forms.Button();
            this.chkEditLogo = new System.Windows.Forms.CheckBox();
            this.btnChangeLogo = new System.Windows.Forms.Button();
            this.chkSolid = new System.Windows.Forms.CheckBox();
            this.nudHeight = new System.Windows.Forms.NumericUpDown();
            this.nudWidth = new System.Windows.Forms.NumericUpDown();
            this.nudY = new System.Windows.Forms.NumericUpDown();
            this.nudX = new System.Windows.Forms.NumericUpDown();
            this.btnRemoveRegion = new System.Windows.Forms.Button();
            this.btnAddRegion = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblHeight = new System.Windows.Forms.Label();
            this.lblWidth = new System.Windows.Forms.Label();
            this.lblY = new System.Windows.Forms.Label();
            this.lblX = new System.Windows.Forms.Label();
            this.lstRegions = new System.Windows.Forms.ListBox();
            this.lblRegions = new System.Windows.Forms.Label();
            this.pnlHeader = new System.Windows.Forms.Panel();
            this.pnlPreview = new System.Windows.Forms.Panel();
            this.pbPreview = new System.Windows.Forms.PictureBox();
            this.dlgOpenLogo = new System.Windows.Forms.OpenFileDialog();
            this.lblMfgCaption = new System.Windows.Forms.Label();
            this.lblMfg = new System.Windows.Forms.Label();
            this.pnlInfo = new System.Windows.Forms.Panel();
            this.lblModel = new System.Windows.Forms.Label();
            this.lblModelCaption = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.lblVersionCaption = new System.Windows.Forms.Label();
            this.pnlBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudHeight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudWidth)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudY)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudX)).BeginInit();
            this.pnlHeader.SuspendLayout();
            this.pnlPreview.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbPreview)).BeginInit();
            this.pnlInfo.SuspendLayout();
            this.SuspendLayout();
            
            #endregion

            #region Form Layout
            #region Panel pnlBottom
            this.pnlBottom.Controls.Add(this.btnRemoveLogo);
            this.pnlBottom.Controls.Add(this.chkEditLogo);
            this.pnlBottom.Controls.Add(this.btnChangeLogo);
            this.pnlBottom.Controls.Add(this.chkSolid);
            this.pnlBottom.Controls.Add(this.nudHeight);
            this.pnlBottom.Controls.Add(this.nudWidth);
            this.pnlBottom.Controls.Add(this.nudY);
            this.pnlBottom.Controls.Add(this.nudX);
            this.pnlBottom.Controls.Add(this.btnRemoveRegion);
            this.pnlBottom.Controls.Add(this.btnAddRegion);
            this.pnlBottom.Controls.Add(this.btnOK);
            this.pnlBottom.Controls.Add(this.btnCancel);
            this.pnlBottom.Controls.Add(this.lblHeight);
            this.pnlBottom.Controls.Add(this.lblWidth);
            this.pnlBottom.Controls.Add(this.lblY);
            this.pnlBottom.Controls.Add(this.lblX);
            this.pnlBottom.Controls.Add(this.lstRegions);
            this.pnlBottom.Controls.Add(this.lblRegions);
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.Location = new System.Drawing.Point(0, 460);
            this.pnlBottom.Size = new System.Drawing.Size(544, 72);
            this.pnlBottom.TabIndex = 24;
            #endregion
            #region Button btnRemoveLogo
            this.btnRemoveLogo.Location = new System.Drawing.Point(240, 4);
            this.btnRemoveLogo.Size = new System.Drawing.Size(75, 20);
            this.btnRemoveLogo.TabIndex = 0;
            this.btnRemoveLogo.Text = "Show logo";
            this.btnRemoveLogo.UseVisualStyleBackColor = true;
            this.btnRemoveLogo.Visible = false;
            this.btnRemoveLogo.Click += new System.EventHandler(btnRemoveLogo_Click);
            #endregion
            #region CheckBox chkEditLogo
            this.chkEditLogo.AutoSize = true;
            this.chkEditLogo.Location = new System.Drawing.Point(144, 4);
            this.chkEditLogo.Size = new System.Drawing.Size(75, 20);
            this.chkEditLogo.TabIndex = 1;
            this.chkEditLogo.Text = "Edit Logo";
            this.chkEditLogo.UseVisualStyleBackColor = true;
            this.chkEditLogo.Visible = false;
            this.chkEditLogo.CheckedChanged += new System.EventHandler(chkEditLogo_CheckedChanged);
            #endregion
            #region Button btnChangeLogo
            this.btnChangeLogo.Location = new System.Drawing.Point(320, 4);
            this.btnChangeLogo.Size = new System.Drawing.Size(168, 20);
            this.btnChangeLogo.TabIndex = 2;
            this.btnChangeLogo.Text = "Change Logo Image...";
            this.btnChangeLogo.UseVisualStyleBackColor = true;
            this.btnChangeLogo.Click += new System.EventHandler(btnChangeLogo_Click);
            #endregion
            #region CheckBox chkSolid
            this.chkSolid.AutoSize = true;
            this.chkSolid.Checked = true;
            this.chkSolid.CheckState = System.Windows.Forms.CheckState.Indeterminate;
            this.chkSolid.Location = new System.Drawing.Point(8, 30);
            this.chkSolid.Size = new System.Drawing.Size(152, 24);
            this.chkSolid.TabIndex = 3;
            this.chkSolid.Text = "&Solid";
            this.chkSolid.UseVisualStyleBackColor = true;
            this.chkSolid.CheckedChanged += new System.EventHandler(chkSolid_CheckedChanged);
            #endregion
            #region NumericUpDown nudHeight
            this.nudHeight.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.nudHeight.Location = new System.Drawing.Point(64, 30);
            this.nudHeight.Maximum = new decimal(new int[] { 9999, 0, 0, 0 });
            this.nudHeight.Size = new System.Drawing.Size(48, 20);
            this.nudHeight.TabIndex = 4;
            this.nudHeight.ValueChanged += new System.EventHandler(nud_ValueChanged);
            #endregion
            #region NumericUpDown nudWidth
            this.nudWidth.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.nudWidth.Location = new System.Drawing.Point(176, 30);
            this.nudWidth.Maximum = new decimal(new int[] { 9999, 0, 0, 0 });
            this.nudWidth.Size = new System.Drawing.Size(48, 20);
            this.nudWidth.TabIndex = 5;
            this.nudWidth.ValueChanged += new System.EventHandler(nud_ValueChanged);
            #endregion
            #region NumericUpDown nudY
            this.nudY.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.nudY.Location = new System.Drawing.Point(288, 30);
            this.nudY.Maximum = new decimal(new int[] { 9999, 0, 0, 0 });
            this.nudY.Size = new System.Drawing.Size(48, 20);
            this.nudY.TabIndex = 6;
            this.nudY.ValueChanged += new System.EventHandler(nud_ValueChanged);
            #endregion
            #region NumericUpDown nudX
            this.nudX.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.nudX.Location = new System.Drawing.Point(400, 30);
            this.nudX.Maximum = new decimal(new int[] { 9999, 0, 0, 0 });
            this.nudX.Size = new System.Drawing.Size(48, 20);
            this.nudX.TabIndex = 7;
            this.nudX.ValueChanged += new System.EventHandler(nud_ValueChanged);
            #endregion
            #region Button btnRemoveRegion
            this.btnRemoveRegion.Location = new System.Drawing.Point(496, 4);
            this.btnRemoveRegion.Size = new System.Drawing.Size(41, 20);
            this.btnRemoveRegion.TabIndex = 8;
            this.btnRemoveRegion.Text = "Clear";
            this.btnRemoveRegion.UseVisualStyleBackColor = true;
            this.btnRemoveRegion.Click += new System.EventHandler(btnRemoveRegion_Click);
            #endregion
            #region Button btnAddRegion
            this.btnAddRegion.Location = new System.Drawing.Point(496, 30);
            this.btnAddRegion.Size = new System.Drawing.Size(41, 20);
            this.btnAddRegion.TabIndex = 9;
            this.btnAddRegion.Text = "Clear";
            this.btnAddRegion.UseVisualStyleBackColor = true;
            this.btnAddRegion.Click += new System.EventHandler(btnAddRegion_Click);
            #endregion
            #region Button btnOK
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(136, 56);
            this.btnOK.Size = new System.Drawing.Size(72, 24);
            this.btnOK.TabIndex = 10;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            #endregion
            #region Button btnCancel
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(288, 56);
            this.btnCancel.Size = new System.Drawing.Size(72, 24);
            this.btnCancel.TabIndex = 11;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            #endregion
            #region Label lblHeight
            this.lblHeight.AutoSize = true;
            this.lblHeight.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblHeight.Location = new System.Drawing.Point(8, 34);
            this.lblHeight.Size = new System.Drawing.Size(48, 16);
            this.lblHeight.TabIndex = 12;
            this.lblHeight.Text = "Style:";
            #endregion
            #region Label lblWidth
            this.lblWidth.AutoSize = true;
            this.lblWidth.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblWidth.Location = new System.Drawing.Point(120, 34);
            this.lblWidth.Size = new System.Drawing.Size(56, 16);
            this.lblWidth.TabIndex = 13;
            this.lblWidth.Text = "Padding:";
            #endregion
            #region Label lblY
            this.lblY.AutoSize = true;
            this.lblY.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblY.Location = new System.Drawing.Point(232, 34);
            this.lblY.Size = new System.Drawing.Size(48, 16);
            this.lblY.TabIndex = 14;
            this.lblY.Text = "Min:";
            #endregion
            #region Label lblX
            this.lblX.AutoSize = true;
            this.lblX.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblX.Location = new System.Drawing.Point(344, 34);
            this.lblX.Size = new System.Drawing.Size(56, 16);
            this.lblX.TabIndex = 15;
            this.lblX.Text = "Max:";
            #endregion
            #region ListBox lstRegions
            this.lstRegions.FormattingEnabled = true;
            this.lstRegions.Items.AddRange(new object[] { "Top", "Middle", "Bottom" });
            this.lstRegions.Location = new System.Drawing.Point(8, 56);
            this.lstRegions.ScrollAlwaysVisible = true;
            this.lstRegions.Size = new System.Drawing.Size(128, 108);
            this.lstRegions.TabIndex = 16;
            this.lstRegions.SelectedIndexChanged += new System.EventHandler(lstRegions_SelectedIndexChanged);
            #endregion
            #region Label lblRegions
            this.lblRegions.AutoSize = true;
            this.lblRegions.Location = new System.Drawing.Point(8, 4);
            this.lblRegions.Size = new System.Drawing.Size(72, 16);
            this.lblRegions.TabIndex = 17;
            this.lblRegions.Text = "Logo location:";
            #endregion
            #region Panel pnlHeader
            this.pnlHeader.Controls.Add(this.pnlInfo);
            this.pnlHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlHeader.Location = new System.Drawing.Point(0, 0);
            this.pnlHeader.Size = new System.Drawing.Size(544, 64);
            this.pnlHeader.TabIndex = 25;
            #endregion
            #region Panel pnlPreview
            this.pnlPreview.AutoScroll = true;
            this.pnlPreview.BackColor = System.Drawing.Color.White;
            this.pnlPreview.Controls.Add(this.pbPreview);
            this.pnlPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlPreview.Location = new System.Drawing.Point(0, 64);
            this.pnlPreview.Size = new System.Drawing.Size(544, 396);
            this.pnlPreview.TabIndex = 17;
            this.pnlPreview.Resize += new System.EventHandler(pnlPreview_Resize);
            #endregion
            #region PictureBox pbPreview
            this.pbPreview.BackColor = System.Drawing.Color.White;
            this.pbPreview.Location = new System.Drawing.Point(0, 0);
            this.pbPreview.Size = new System.Drawing.Size(36, 460);
            this.pbPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbPreview.TabIndex = 0;
            this.pbPreview.TabStop = false;
            #endregion
            #region OpenFileDialog dlgOpenLogo
            this.dlgOpenLogo.FileName = "";
            this.dlgOpenLogo.Filter = "BMP Files (*.bmp)|*.bmp";
            #endregion
            #region Label lblMfgCaption
            this.lblMfgCaption.AutoSize = true;
            this.lblMfgCaption.Location = new System.Drawing.Point(144, 8);
            this.lblMfgCaption.Size = new System.Drawing.Size(232, 24);
            this.lblMfgCaption.TabIndex = 18;
            this.lblMfgCaption.Text = "Manufacturer:";
            #endregion
            #region Label lblMfg
            this.lblMfg.AutoSize = true;
            this.lblMfg.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblMfg.Location = new System.Drawing.Point(144, 37);
            this.lblMfg.Size = new System.Drawing.Size(192, 16);
            this.lblMfg.TabIndex = 24;
            this.lblMfg.Text = "Manufacturer";
            #endregion
            #region Panel pnlInfo
            this.pnlInfo.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.pnlInfo.Controls.Add(this.lblVersion);
            this.pnlInfo.Controls.Add(this.lblVersionCaption);
            this.pnlInfo.Controls.Add(this.lblModel);
            this.pnlInfo.Controls.Add(this.lblModelCaption);
            this.pnlInfo.Controls.Add(this.lblMfg);
            this.pnlInfo.Controls.Add(this.lblMfgCaption);
            this.pnlInfo.Location = new System.Drawing.Point(0, 0);
            this.pnlInfo.Size = new System.Drawing.Size(544, 64);
            this.pnlInfo.TabIndex = 26;
            #endregion
            #region Label lblModel
            this.lblModel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left;
            this.lblModel.AutoSize = true;
            this.lblModel.Location = new System.Drawing.Point(144, 12);
            this.lblModel.Size = new System.Drawing.Size(232, 16);
            this.lblModel.TabIndex = 23;
            this.lblModel.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Bold);
            this.lblModel.Text = "Model";
            #endregion
            #region Label lblModelCaption
            this.lblModelCaption.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left;
            this.lblModelCaption.AutoSize = true;
            this.lblModelCaption.Location = new System.Drawing.Point(144, 28);
            this.lblModelCaption.Size = new System.Drawing.Size(88, 16);
            this.lblModelCaption.TabIndex = 26;
            this.lblModelCaption.Text = "Model:";
            #endregion
            #region Label lblVersion
            this.lblVersion.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left;
            this.lblVersion.AutoSize = true;
            this.lblVersion.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblVersion.Location = new System.Drawing.Point(144, 52);
            this.lblVersion.Size = new System.Drawing.Size(192, 16);
            this.lblVersion.TabIndex = 24;
            this.lblVersion.Text = "Version";
            #endregion
            #region Label lblVersionCaption
            this.lblVersionCaption.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left;
            this.lblVersionCaption.AutoSize = true;
            this.lblVersionCaption.Location = new System.Drawing.Point(240, 28);
            this.lblVersionCaption.Size = new System.Drawing.Size(88, 16);
            this.lblVersionCaption.TabIndex = 25;
            this.lblVersionCaption.Text = "Version:";
            #endregion
            
            #endregion

            #region Form RedactionConfigForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(544, 532);
            this.Controls.Add(this.pnlPreview);
            this.Controls.Add(this.pnlHeader);
            this.Controls.Add(this.pnlBottom);
            this.KeyPreview = true;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Redaction Settings";
            this.WindowState = System.Windows.Forms.FormWindowState.Normal;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(Form_FormClosed);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(keyUp);
            this.pnlBottom.ResumeLayout(false);
            this.pnlBottom.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudHeight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudWidth)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudY)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudX)).EndInit();
            this.pnlHeader.ResumeLayout(false);
            this.pnlPreview.ResumeLayout(false);
            this.pnlPreview.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbPreview)).EndInit();
            this.pnlInfo.ResumeLayout(false);
            this.pnlInfo.PerformLayout();
            this.ResumeLayout(false);
            #endregion
        }
        #endregion
        MomentumTools momentumTools;
        string m_PreviewImage = String.Empty;
        /// <summary>
        /// Pixel size of the preview bitmap, read in initConfig and used as the spinner maxima.
        /// </summary>
        int m_PreviewWidth;
        int m_PreviewHeight;
        /// <summary>
        /// Where the logo is drawn, in preview-image pixels. It is edited through the spinners
        /// while chkEditLogo is checked.
        /// </summary>
        public Rectangle m_LogoRect;
        /// <summary>
        /// While true, nud_ValueChanged in logo mode ignores spinner changes, so the four spinners
        /// can be loaded from m_LogoRect one by one without half-loaded values being copied back
        /// into it.
        /// </summary>
        bool m_MaintainAspect;
        /// <summary>
        /// Item i of lstRegions stands for element i here; add and remove change both at the same
        /// index so they stay the same length.
        /// </summary>
        public List<Rectangle> m_RedactionRects = new List<Rectangle>();
        string m_Mfg = String.Empty;
        string m_Model = String.Empty;
        string m_Version = String.Empty;
        /// <summary>
        /// Empty, or a path; the logo is drawn only while File.Exists is true for it.
        /// </summary>
        public string m_LogoFile = String.Empty;
        List<string> m_Mfgs = new List<string>();
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clears the designer placeholder texts and list items so nothing stale shows before
        /// initConfig runs.
        /// </summary>
        public RedactionConfigForm()
        {
            InitializeComponent();
            SetTitleBarIcon();
            lblMfg.Text = string.Empty;
            lblModel.Text = string.Empty;
            lblVersion.Text = string.Empty;
            lstRegions.Items.Clear();
        }

        /// <summary>
        /// If the embedded resource is not found, the stream is null and the form keeps its default
        /// icon.
        /// </summary>
        private void SetTitleBarIcon()
        {
            Stream iconStream = this.GetType().Assembly.GetManifestResourceStream("MomentumViewer.Images.MomentumViewer.ico");
            if (iconStream != null)
            {
                Icon appicon = new Icon(iconStream);
                this.Icon = appicon;
            }
        }

        public void initConfig(MomentumTools inputTools, string strPreviewImage, string strMfg, string strModel, string strVersion, Rectangle[] rects,
            string strLogoFile, Rectangle logoRect)
        {
            momentumTools = inputTools;
            m_PreviewImage = strPreviewImage;
            m_Mfg = strMfg;
            m_Model = strModel;
            m_Version = strVersion;
            lblMfg.Text = strMfg;
            lblModel.Text = strModel;
            lblVersion.Text = strVersion;
            m_LogoFile = strLogoFile;
            m_LogoRect = logoRect;

            // Clearing first lets initConfig run again without duplicating rectangles; a null
            // array leaves the list empty.
            m_RedactionRects.Clear();
            if (rects != null)
            {
                m_RedactionRects.AddRange(rects);
            }

            lstRegions.Items.Clear();
            // Each item is "Middle" plus a 1-based index, so three rectangles give Middle1,
            // Middle2, Middle3, the same scheme btnAddRegion_Click uses.
            for (int i = 0; i < m_RedactionRects.Count; i++)
            {
                ListBox.ObjectCollection l = lstRegions.Items;
                string where = "Middle";
                int rectIndex = i + 1;
                l.Add(where + rectIndex.ToString("0"));
            }

            // This bitmap becomes the displayed image. For a 640x480 image, nudX and nudWidth are
            // capped at 640 and nudY and nudHeight at 480.
            Bitmap bmp = new Bitmap(m_PreviewImage);
            m_PreviewWidth = bmp.Width;
            m_PreviewHeight = bmp.Height;
            nudWidth.Maximum = Convert.ToDecimal(m_PreviewWidth);
            nudHeight.Maximum = Convert.ToDecimal(m_PreviewHeight);
            nudX.Maximum = Convert.ToDecimal(m_PreviewWidth);
            nudY.Maximum = Convert.ToDecimal(m_PreviewHeight);

            // Selecting index 0 fires lstRegions_SelectedIndexChanged, and each spinner assignment
            // in LoadSelectedRedaction fires nud_ValueChanged. That handler rewrites the first
            // rectangle spinner by spinner and redraws, ending with the clamped loaded values.
            if (lstRegions.Items.Count > 0)
            {
                lstRegions.SelectedIndex = 0;
                LoadSelectedRedaction();
                // Paints the incoming array in black, matching what DrawRedactions paints while
                // chkSolid is checked.
                PelvoNo.Media.MediaUtils.RedactImage(bmp, rects, Color.Black);
            }

            // The logo is drawn after the rectangles so it sits above them; the logo controls are
            // revealed only when the file exists.
            if (File.Exists(m_LogoFile))
            {
                btnRemoveLogo.Visible = true;
                chkEditLogo.Visible = true;
                Bitmap logoImage = new Bitmap(m_LogoFile);
                Graphics g = Graphics.FromImage(bmp);

                try
                {
                    g.DrawImage(logoImage, m_LogoRect);
                }
                finally
                {
                    // Disposing in finally releases the Graphics even if DrawImage throws.
                    if (g != null)
                    {
                        ((IDisposable)g).Dispose();
                    }
                }
            }

            pbPreview.Image = bmp;
            autoSizePictureBox();
        }

        /// <summary>
        /// If the image fits the panel on both axes, the box fills the panel and centres the image.
        /// Otherwise the box takes the image size and is undocked so the panel's AutoScroll can
        /// scroll it. An axis that overflows is pinned at 0 and the other is centred: for a 544x396
        /// panel and an 800x300 image, Left is 0 and Top is 396/2 - 300/2 = 48.
        /// </summary>
        private void autoSizePictureBox()
        {
            if (pbPreview.Image == null)
            {
                return;
            }

            if (pbPreview.Image.Width <= pnlPreview.Width)
            {
                if (pbPreview.Image.Height <= pnlPreview.Height)
                {
                    if (pbPreview.SizeMode != PictureBoxSizeMode.CenterImage)
                        pbPreview.SizeMode = PictureBoxSizeMode.CenterImage;
                    if (pbPreview.Dock != DockStyle.Fill)
                        pbPreview.Dock = DockStyle.Fill;
                    return;
                }
            }

            if (pbPreview.SizeMode != PictureBoxSizeMode.AutoSize)
                pbPreview.SizeMode = PictureBoxSizeMode.AutoSize;
            if (pbPreview.Dock != DockStyle.None)
            {
                pbPreview.Dock = DockStyle.None;
            }

            if (pbPreview.Image.Width > pnlPreview.Width)
            {
                pbPreview.Left = 0;
            }
            else
            {
                pbPreview.Left = Convert.ToInt32(pnlPreview.Width / 2.0 - pbPreview.Width / 2.0);
            }

            if (pbPreview.Image.Height > pnlPreview.Height)
            {
                pbPreview.Top = 0;
                return;
            }

            pbPreview.Top = Convert.ToInt32(pnlPreview.Height / 2.0 - pbPreview.Height / 2.0);
        }
        /// <summary>
        /// Reloads the preview from disk on every call so earlier paint never accumulates, then
        /// paints rectangles (black if chkSolid is checked, white if not) and the logo in that
        /// order.
        /// </summary>
        private void DrawRedactions()
        {
            Bitmap bmp = new Bitmap(m_PreviewImage);
            if (m_RedactionRects.Any())
            {
                // tmpbmp refers to the same bitmap, so RedactImage paints into bmp itself.
                Bitmap tmpbmp = bmp;
                Rectangle[] args = m_RedactionRects.ToArray();
                Color cColor;
                if (chkSolid.Checked)
                {
                    cColor = Color.Black;
                }
                else
                {
                    cColor = Color.White;
                }

                PelvoNo.Media.MediaUtils.RedactImage(tmpbmp, args, cColor);
            }

            if (File.Exists(m_LogoFile))
            {
                Bitmap logoImage = new Bitmap(m_LogoFile);
                Graphics g = Graphics.FromImage(bmp);

                try
                {
                    g.DrawImage(logoImage, m_LogoRect);
                }
                finally
                {
                    if (g != null)
                    {
                        ((IDisposable)g).Dispose();
                    }
                }
            }

            // The new image is set before the old one is disposed, so the PictureBox never holds a
            // disposed image.
            Image oldImage = pbPreview.Image;
            pbPreview.Image = bmp;
            oldImage?.Dispose();
            autoSizePictureBox();
        }

        /// <summary>
        /// Copies the selected rectangle into the spinners, clamping each component to the spinner
        /// range because NumericUpDown.Value rejects values outside Minimum..Maximum. For example,
        /// a width of 700 with a maximum of 640 loads as 640. Each assignment can fire
        /// nud_ValueChanged.
        /// </summary>
        private void LoadSelectedRedaction()
        {
            if (lstRegions.SelectedIndex >= 0)
            {
                if (lstRegions.SelectedIndex < m_RedactionRects.Count)
                {
                    Rectangle redactRect = m_RedactionRects[lstRegions.SelectedIndex];
                    if (redactRect.X < nudX.Minimum)
                    {
                        nudX.Value = nudX.Minimum;
                    }
                    else if (redactRect.X > nudX.Maximum)
                    {
                        nudX.Value = nudX.Maximum;
                    }
                    else
                    {
                        nudX.Value = Convert.ToDecimal(redactRect.X);
                    }

                    if (redactRect.Y < nudY.Minimum)
                    {
                        nudY.Value = nudY.Minimum;
                    }
                    else if (redactRect.Y > nudY.Maximum)
                    {
                        nudY.Value = nudY.Maximum;
                    }
                    else
                    {
                        nudY.Value = Convert.ToDecimal(redactRect.Y);
                    }

                    if (redactRect.Width < nudWidth.Minimum)
                    {
                        nudWidth.Value = nudWidth.Minimum;
                    }
                    else if (redactRect.Width > nudWidth.Maximum)
                    {
                        nudWidth.Value = nudWidth.Maximum;
                    }
                    else
                    {
                        nudWidth.Value = Convert.ToDecimal(redactRect.Width);
                    }

                    if (redactRect.Height < nudHeight.Minimum)
                    {
                        nudHeight.Value = nudHeight.Minimum;
                        // The early returns only end the method; they act like the else chains
                        // used for the other three spinners.
                        return;
                    }

                    if (redactRect.Height > nudHeight.Maximum)
                    {
                        nudHeight.Value = nudHeight.Maximum;
                        return;
                    }

                    nudHeight.Value = Convert.ToDecimal(redactRect.Height);
                }
            }
        }

        /// <summary>
        /// In logo edit mode the spinners keep showing the logo rectangle, so selection changes do
        /// not reload them.
        /// </summary>
        private void lstRegions_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!chkEditLogo.Checked)
                LoadSelectedRedaction();
        }

        /// <summary>
        /// Routes spinner changes. In logo mode with the guard clear, all four spinner values
        /// replace m_LogoRect. In logo mode with the guard set, nothing happens. Otherwise the
        /// values go into the selected rectangle. Either path then redraws.
        /// </summary>
        private void nud_ValueChanged(object sender, EventArgs e)
        {
            if (chkEditLogo.Checked)
            {
                if (!m_MaintainAspect)
                {
                    m_LogoRect.X = Convert.ToInt32(nudX.Value);
                    m_LogoRect.Y = Convert.ToInt32(nudY.Value);
                    m_LogoRect.Width = Convert.ToInt32(nudWidth.Value);
                    m_LogoRect.Height = Convert.ToInt32(nudHeight.Value);
                    DrawRedactions();
                    return;
                }
            }
            else if (lstRegions.SelectedIndex >= 0)
            {
                if (lstRegions.Items.Count > 0)
                {
                    // Rectangle is a struct, so this is a copy; storing it back into the list is
                    // what makes the edit stick.
                    Rectangle redactRect = m_RedactionRects[lstRegions.SelectedIndex];
                    redactRect.X = Convert.ToInt32(nudX.Value);
                    redactRect.Y = Convert.ToInt32(nudY.Value);
                    redactRect.Width = Convert.ToInt32(nudWidth.Value);
                    redactRect.Height = Convert.ToInt32(nudHeight.Value);
                    m_RedactionRects[lstRegions.SelectedIndex] = redactRect;
                    DrawRedactions();
                }
            }
        }

        /// <summary>
        /// Appends a 100x100 rectangle at the origin, labelled from the item count: with two items
        /// the new one is Middle3. The rectangle is added before SelectedIndex is set, so
        /// LoadSelectedRedaction finds it.
        /// </summary>
        private void btnAddRegion_Click(object sender, EventArgs e)
        {
            ListBox.ObjectCollection lstWhere = lstRegions.Items;
            string lstWhat = "Middle";
            int rectIndex = lstRegions.Items.Count + 1;
            lstWhere.Add(lstWhat + rectIndex.ToString("0"));
            Rectangle redactRect = new Rectangle();
            redactRect.X = 0;
            redactRect.Y = 0;
            redactRect.Width = 100;
            redactRect.Height = 100;
            m_RedactionRects.Add(redactRect);
            lstRegions.SelectedIndex = lstRegions.Items.Count - 1;
            DrawRedactions();
        }

        /// <summary>
        /// Removes the same index from both lists and selects the previous item. Removing the first
        /// item leaves nothing selected. The preview is redrawn even when nothing was removed.
        /// </summary>
        private void btnRemoveRegion_Click(object sender, EventArgs e)
        {
            if (lstRegions.SelectedIndex >= 0)
            {
                if (lstRegions.Items.Count > 0)
                {
                    int tmp = lstRegions.SelectedIndex;
                    m_RedactionRects.RemoveAt(tmp);
                    lstRegions.Items.RemoveAt(tmp);
                    if (tmp - 1 >= 0)
                    {
                        if (lstRegions.Items.Count > 0)
                        {
                            lstRegions.SelectedIndex = tmp - 1;
                        }
                    }
                }
            }

            DrawRedactions();
        }

        /// <summary>
        /// Swaps in a 1x1 placeholder before disposing the preview, so the closing PictureBox never
        /// holds a disposed image.
        /// </summary>
        private void Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            Image currImg = pbPreview.Image;
            Bitmap bitmap = new Bitmap(1, 1);
            pbPreview.Image = bitmap;
            currImg?.Dispose();
        }

        private void chkSolid_CheckedChanged(object sender, EventArgs e)
        {
            DrawRedactions();
        }

        /// <summary>
        /// Keeps the fit-or-scroll choice current when the panel size changes.
        /// </summary>
        private void pnlPreview_Resize(object sender, EventArgs e)
        {
            autoSizePictureBox();
        }

        /// <summary>
        /// Acts only when the file dialog returns OK. Checking chkEditLogo fires
        /// chkEditLogo_CheckedChanged, which first loads the spinners from the old rectangle. An
        /// empty rectangle then becomes 100x100 at the origin and is loaded again.
        /// </summary>
        private void btnChangeLogo_Click(object sender, EventArgs e)
        {
            if (dlgOpenLogo.ShowDialog() == DialogResult.OK)
            {
                m_LogoFile = dlgOpenLogo.FileName;
                chkEditLogo.Checked = true;
                if (m_LogoRect.IsEmpty)
                {
                    m_LogoRect.Width = 100;
                    m_LogoRect.Height = 100;
                }

                // As in chkEditLogo_CheckedChanged, the spinners are loaded without their change
                // handler copying a spinner not yet loaded back into the logo rectangle.
                m_MaintainAspect = true;
                nudX.Value = Convert.ToDecimal(m_LogoRect.X);
                nudY.Value = Convert.ToDecimal(m_LogoRect.Y);
                nudWidth.Value = Convert.ToDecimal(m_LogoRect.Width);
                nudHeight.Value = Convert.ToDecimal(m_LogoRect.Height);
                m_MaintainAspect = false;
                chkEditLogo.Visible = true;
                btnRemoveLogo.Visible = true;
                DrawRedactions();
            }
        }

        /// <summary>
        /// When checked, the spinners show the logo rectangle under the guard. When cleared, the
        /// selected region is reloaded, and its spinner changes are written back into that region
        /// and redrawn.
        /// </summary>
        private void chkEditLogo_CheckedChanged(object sender, EventArgs e)
        {
            if (chkEditLogo.Checked)
            {
                m_MaintainAspect = true;
                nudX.Value = Convert.ToDecimal(m_LogoRect.X);
                nudY.Value = Convert.ToDecimal(m_LogoRect.Y);
                nudWidth.Value = Convert.ToDecimal(m_LogoRect.Width);
                nudHeight.Value = Convert.ToDecimal(m_LogoRect.Height);
                m_MaintainAspect = false;
                return;
            }

            LoadSelectedRedaction();
        }

        /// <summary>
        /// Clearing the path hides the logo on the next redraw, while m_LogoRect is kept for a
        /// later logo. Clearing chkEditLogo fires its handler, which points the spinners back at
        /// the selected region.
        /// </summary>
        private void btnRemoveLogo_Click(object sender, EventArgs e)
        {
            if (m_LogoFile.Length > 0)
            {
                m_LogoFile = string.Empty;
                DrawRedactions();
            }

            btnRemoveLogo.Visible = false;
            chkEditLogo.Checked = false;
            chkEditLogo.Visible = false;
        }

        /// <summary>
        /// KeyPreview lets the form see Escape before the focused control does; setting
        /// DialogResult closes the modal dialog as Cancel.
        /// </summary>
        private void keyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                DialogResult = DialogResult.Cancel;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private Panel pnlBottom;
        private Panel pnlHeader;
        private Label lblRegions;
        private ListBox lstRegions;
        private Button btnOK;
        private Button btnCancel;
        private Label lblHeight;
        private Label lblWidth;
        private Label lblY;
        private Label lblX;
        private Button btnAddRegion;
        private Button btnRemoveRegion;
        private NumericUpDown nudHeight;
        private NumericUpDown nudWidth;
        private NumericUpDown nudY;
        private NumericUpDown nudX;
        private CheckBox chkSolid;
        private Panel pnlPreview;
        private PictureBox pbPreview;
        private Button btnChangeLogo;
        private OpenFileDialog dlgOpenLogo;
        private CheckBox chkEditLogo;
        private Button btnRemoveLogo;
        private Panel pnlInfo;
        private Label lblVersion;
        private Label lblVersionCaption;
        private Label lblModel;
        private Label lblModelCaption;
        private Label lblMfg;
        private Label lblMfgCaption;

    }
}
