/*
 * Holds the panel's advanced settings as public fields, each paired with a public constant
 * default, and copies them into the dialog's controls. The constructor seeds most fields from
 * their defaults, builds the controls, sets the window icon from an embedded resource and finally
 * calls SaveSettings. LoadSettings then pushes the current field values into the controls,
 * repairing empty, banned or clashing delimiters on the way. Because LoadSettings writes to
 * controls, it can run only after the constructor's InitializeComponent call has created them.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace MomentumControlPanel
{
	public partial class AdvancedForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// The guardian interval goes with the watchdog switch: LoadSettings enables the interval
		/// control and its label only while the watchdog is on.
		/// </summary>
		public const int m_DefaultGuardianInteval = 30;
		public int m_GuardianInterval;

		public const bool m_DefaultWatchdogEnabled = true;
		public bool m_WatchdogEnabled;

		public const int m_DefaultTimerInteval = 30;
		public int m_TimerInterval;

		public const int m_DefaultExportDelayInMinutes = 1;
		public int m_ExportDelayInMinutes;

		public const int m_DefaultAutoLogoutThresholdInMinutes = 30;
		public int m_AutoLogoutThresholdInMinutes;

		public const bool m_DefaultExportYearMonthFolders = true;
		public bool m_ExportYearMonthFolders;

		public const bool m_DefaultOverwriteExistingExports = true;
		public bool m_OverwriteExistingExports;

		public const bool m_DefaultThumbCreation = true;
		public bool m_ThumbCreation;

		public const int m_DefaultThumbWidth = 320;
		public int m_ThumbWidth;

		public const int m_DefaultThumbHeight = 240;
		public int m_ThumbHeight;

		public const bool m_DefaultIgnoreArchivedFlag = false;
		public bool m_IgnoreArchivedFlag;

		public const bool m_DefaultIgnoreExportedFlag = false;
		public bool m_IgnoreExportedFlag;

		public const string m_DefaultExportDateFormat = "yyyyMMdd";
		public string m_ExportDateFormat;

		public const string m_DefaultExportTimeFormat = "HHmmss";
		public string m_ExportTimeFormat;

		/// <summary>
		/// LoadSettings never keeps this character as a delimiter; a field or person-name delimiter
		/// equal to it is replaced by its default.
		/// </summary>
		public const string conBannedExportedFilesDelimiter = "^";
		public const string m_DefaultExportedFilesFieldDelimiter = "_";
		public string m_ExportedFilesFieldDelimiter;

		public const string m_DefaultExportedFilesPersonNameDelimiter = ",";
		public string m_ExportedFilesPersonNameDelimiter;

		/// <summary>
		/// A comma-separated list of field names; the default holds four entries.
		/// </summary>
		public const string m_DefaultExportDescFields = "PatID,PatName,StuDate,StuTime";
		public string m_ExportDescFields;

		public const string m_DefaultExportNamingPreset = "Default";
		public string m_ExportNamingPreset;

		// enable/disable Clown PDF library
		public const bool m_DefaultUseClownPDF = true;
		public bool m_UseClownPDF;

		// enable/disable cine cropping on clinical mode cine
		public const bool m_DefaultCropClinicalCine = true;
		public bool m_CropClinicalCine;

		/// <summary>
		/// Set to true only while LoadSettings fills the date, time, delimiter, description and
		/// naming-preset controls, and set back to false before the remaining controls are filled.
		/// </summary>
		private bool loadedFlag;
		private bool reservedFlag;

		/// <summary>
		/// An instance field rather than a constant because its value, the current user's temp
		/// folder from Path.GetTempPath, is only known at run time.
		/// </summary>
		public string m_DefaultActivityLogPath;
		public string m_ActivityLogPath;

		public const bool m_DefaultEnforcePasswordPolicy = false;
		public bool m_EnforcePasswordPolicy;

		public const bool m_DefaultHidePatientInfo = false;
		public bool m_HidePatientInfo;

		public const bool m_DefaultDebugMode = false;
		public bool m_DebugMode;

		/// <summary>
		/// Like the other settings the constructor does not assign, this field keeps the language
		/// default of 0, which matches its constant.
		/// </summary>
		public const int m_DefaultPDFMaxFileSize = 0;
		public int m_PDFMaxFileSize;

		public const string m_DefaultWebProxyServer = "";
		public string m_WebProxyServer;

		public const bool m_DefaultBGRFlip = false;
		public bool m_BGRFlip;

		public const bool m_DefaultUseFoDicom = true;
		public bool m_UseFoDicom;

		public const int m_DefaultCineFrameBatchSize = 0;
		public int m_CineFrameBatchSize;

		public const bool m_DefaultShowCineConversionProgress = true;
		public bool m_ShowCineConversionProgress;

		private System.ComponentModel.IContainer components;
		private Button saveButton;
		private Button cancelButton;
		private Label guardianIntervalLabel;
		private NumericUpDown exportDelayUpDown;
		private CheckBox yearMonthFoldersCheckBox;
		private CheckBox thumbCreationCheckBox;
		private NumericUpDown thumbWidthUpDown;
		private Label timerIntervalLabel;
		private NumericUpDown thumbHeightUpDown;
		private Label exportDelayLabel;
		private CheckBox ignoreArchivedCheckBox;
		private CheckBox ignoreExportedCheckBox;
		private Label exportFolderLabel;
		private TextBox exportDateFormatTextBox;
		private TextBox fieldDelimiterTextBox;
		private Label fieldDelimiterLabel;
		private TextBox descFieldsTextBox;
		private Label descFieldsLabel;
		private TextBox exportTimeFormatTextBox;
		private Label timeFormatLabel;
		private Button activityLogBrowseButton;
		private Label dateFormatLabel;
		private NumericUpDown timerIntervalUpDown;
		private CheckBox overwriteExistingCheckBox;
		private CheckBox clownPdfCheckBox;
		private Label namingPresetLabel;
		private ComboBox namingPresetComboBox;
		private Label activityLogPathLabel;
		private TextBox activityLogPathTextBox;
		private Button browseButton;
		private FolderBrowserDialog folderBrowserDialog;
		private CheckBox enforcePasswordCheckBox;
		private CheckBox hidePatientInfoCheckBox;
		private CheckBox debugModeCheckBox;
		private Label pdfMaxFileSizeLabel;
		private NumericUpDown pdfMaxFileSizeUpDown;
		private TextBox webProxyTextBox;
		private Label webProxyLabel;
		private NumericUpDown autoLogoutUpDown;
		private Label autoLogoutLabel;
		private NumericUpDown guardianIntervalUpDown;
		private Label watchdogLabel;
		private CheckBox watchdogCheckBox;
		private CheckBox bgrFlipCheckBox;
		private CheckBox cropCineCheckBox;
		private CheckBox useFoDicomCheckBox;
		private NumericUpDown cineFrameBatchUpDown;
		private Label cineFrameBatchLabel;
		private CheckBox showCineProgressCheckBox;
		private TextBox personNameDelimiterTextBox;
		private Label personNameDelimiterLabel;

		/// <summary>
		/// Field values are seeded before InitializeComponent and SaveSettings run. Fields not
		/// assigned here (the ignore flags, password policy, hide-info, debug, PDF size, BGR flip
		/// and cine batch size) start at false or 0, which equals each of their default constants.
		/// </summary>
		public AdvancedForm()
		{
			m_GuardianInterval = m_DefaultGuardianInteval;
			m_WatchdogEnabled = m_DefaultWatchdogEnabled;
			m_TimerInterval = m_DefaultTimerInteval;
			m_ExportDelayInMinutes = m_DefaultExportDelayInMinutes;
			m_AutoLogoutThresholdInMinutes = m_DefaultAutoLogoutThresholdInMinutes;
			m_ExportYearMonthFolders = m_DefaultExportYearMonthFolders;
			m_OverwriteExistingExports = m_DefaultOverwriteExistingExports;
			m_ThumbCreation = m_DefaultThumbCreation;
			m_ThumbWidth = m_DefaultThumbWidth;
			m_ThumbHeight = m_DefaultThumbHeight;

			m_ExportDateFormat = m_DefaultExportDateFormat;
			m_ExportTimeFormat = m_DefaultExportTimeFormat;
			m_ExportedFilesFieldDelimiter = m_DefaultExportedFilesFieldDelimiter;
			m_ExportedFilesPersonNameDelimiter = m_DefaultExportedFilesPersonNameDelimiter;
			m_ExportDescFields = m_DefaultExportDescFields;

			m_ExportNamingPreset = m_DefaultExportNamingPreset;

			// enable/disable Clown PDF library
			m_UseClownPDF = m_DefaultUseClownPDF;

			// enable/disable cine cropping on clinical mode cine
			m_CropClinicalCine = m_DefaultCropClinicalCine;

			m_DefaultActivityLogPath = System.IO.Path.GetTempPath();
			m_ActivityLogPath = System.IO.Path.GetTempPath();

			m_WebProxyServer = "";

			m_UseFoDicom = m_DefaultUseFoDicom;

			m_ShowCineConversionProgress = m_DefaultShowCineConversionProgress;

			InitializeComponent();
			this.LoadFormIcon();
			// Runs last, after the controls exist and every seeded field holds its default.
			this.SaveSettings();
		}

		/// <summary>
		/// Looks up the embedded icon by the executing assembly's name plus a fixed suffix; for an
		/// assembly named MomentumControlPanel the name is
		/// MomentumControlPanel.Resources.favicon.ico.
		/// </summary>
		private void LoadFormIcon()
		{
			Stream stream = this.GetType().Assembly.GetManifestResourceStream(
				System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".Resources.favicon.ico");
			// GetManifestResourceStream returns null when no resource has that name, and the form
			// then keeps its standard icon instead of failing.
			if (stream != null)
			{
				Icon icon = new System.Drawing.Icon(stream);
				this.Icon = icon;
			}
		}

		/// <summary>
		/// Copies every field into its control and returns nothing. Assigning NumericUpDown.Value
		/// outside the control's Minimum to Maximum range throws ArgumentOutOfRangeException, so
		/// numeric fields set by a caller must fit the ranges set up in InitializeComponent.
		/// </summary>
		public void LoadSettings()
		{
			//
			// Load UI with new settings
			//
			this.guardianIntervalUpDown.Value = new Decimal(m_GuardianInterval);
			this.watchdogCheckBox.Checked = m_WatchdogEnabled;
			// The watchdog flag also greys out the guardian interval control and the watchdog
			// label, so the interval can only be edited while the watchdog is on.
			this.watchdogLabel.Enabled = m_WatchdogEnabled;
			this.guardianIntervalUpDown.Enabled = m_WatchdogEnabled;

			this.timerIntervalUpDown.Value = new Decimal(m_TimerInterval);
			this.exportDelayUpDown.Value = new Decimal(m_ExportDelayInMinutes);
			this.autoLogoutUpDown.Value = new Decimal(m_AutoLogoutThresholdInMinutes);
			this.yearMonthFoldersCheckBox.Checked = m_ExportYearMonthFolders;
			this.overwriteExistingCheckBox.Checked = m_OverwriteExistingExports;
			this.thumbCreationCheckBox.Checked = m_ThumbCreation;
			this.thumbWidthUpDown.Value = new Decimal(m_ThumbWidth);
			this.thumbHeightUpDown.Value = new Decimal(m_ThumbHeight);
			this.ignoreArchivedCheckBox.Checked = m_IgnoreArchivedFlag;
			this.ignoreExportedCheckBox.Checked = m_IgnoreExportedFlag;
			loadedFlag = true;
			this.exportDateFormatTextBox.Text = m_ExportDateFormat;
			this.exportTimeFormatTextBox.Text = m_ExportTimeFormat;
			// handle case of no delimiters
			if (string.IsNullOrEmpty(m_ExportedFilesFieldDelimiter))
			{
				// The repair is written back to the field itself, not only to the text box, so a
				// null or empty delimiter becomes the underscore default for any later reader of
				// the field.
				m_ExportedFilesFieldDelimiter = m_DefaultExportedFilesFieldDelimiter;
			}
			// Checked before the banned-character test below, so the Equals calls that follow
			// never run on a null string.
			if (string.IsNullOrEmpty(m_ExportedFilesPersonNameDelimiter))
			{
				m_ExportedFilesPersonNameDelimiter = m_DefaultExportedFilesPersonNameDelimiter;
			}
			// handle cheeky clever settings
			if (m_ExportedFilesFieldDelimiter.Equals(conBannedExportedFilesDelimiter))
			{
				m_ExportedFilesFieldDelimiter = m_DefaultExportedFilesFieldDelimiter;
			}
			else if (m_ExportedFilesPersonNameDelimiter.Equals(conBannedExportedFilesDelimiter))
			{
				m_ExportedFilesPersonNameDelimiter = m_DefaultExportedFilesPersonNameDelimiter;
			}
			// When both delimiters are the same, for example both "-", the text boxes show the
			// defaults "_" and "," while the two fields keep "-"; only the displayed values are
			// separated.
			if (m_ExportedFilesFieldDelimiter.Equals(m_ExportedFilesPersonNameDelimiter))
			{
				this.fieldDelimiterTextBox.Text = m_DefaultExportedFilesFieldDelimiter;
				this.personNameDelimiterTextBox.Text = m_DefaultExportedFilesPersonNameDelimiter;
			}
			else
			{
				this.fieldDelimiterTextBox.Text = m_ExportedFilesFieldDelimiter;
				this.personNameDelimiterTextBox.Text = m_ExportedFilesPersonNameDelimiter;
			}
			this.descFieldsTextBox.Text = m_ExportDescFields;
			// IndexOf returns -1 when the stored preset is not one of the combo box items, and the
			// first item is then selected instead.
			int index = this.namingPresetComboBox.Items.IndexOf(m_ExportNamingPreset);
			this.namingPresetComboBox.SelectedIndex = (index == -1) ? 0 : index;

			// Cleared here, so every control filled after this point is set while the flag is
			// false.
			loadedFlag = false;

			// enable/disable Clown PDF library
			this.clownPdfCheckBox.Checked = m_UseClownPDF;

			// enable/disable cine cropping on clinical mode cine
			this.cropCineCheckBox.Checked = m_CropClinicalCine;

			// Shown as stored, with no check that the folder exists; the constructor's default is
			// the temp folder.
			this.activityLogPathTextBox.Text = m_ActivityLogPath;

			this.enforcePasswordCheckBox.Checked = m_EnforcePasswordPolicy;

			this.hidePatientInfoCheckBox.Checked = m_HidePatientInfo;

			this.debugModeCheckBox.Checked = m_DebugMode;

			// The PDF size limit, like the other numeric fields, is wrapped in a Decimal because
			// NumericUpDown.Value is of that type.
			this.pdfMaxFileSizeUpDown.Value = new Decimal(m_PDFMaxFileSize);
			
			this.webProxyTextBox.Text = m_WebProxyServer;

			this.bgrFlipCheckBox.Checked = m_BGRFlip;

			this.useFoDicomCheckBox.Checked = m_UseFoDicom;

			// The cine frame batch size starts at 0 unless a caller sets it, so the control's
			// Minimum must allow 0 for this assignment to succeed.
			this.cineFrameBatchUpDown.Value = new Decimal(m_CineFrameBatchSize);

			this.showCineProgressCheckBox.Checked = m_ShowCineConversionProgress;
		}
	}
}
