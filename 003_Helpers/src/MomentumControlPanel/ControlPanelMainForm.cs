/*
 * Windows Forms settings panel whose constructor builds the default folder paths, creates the
 * controls, resolves a base directory and derives HL7 message, secondary log and proxy
 * configuration paths under it. Defaults are built first from
 * GeneralFunctions.GetDefaultWorkingDirectory() joined with resource strings. The base directory
 * is read through the MomentumUtilities registry helpers and falls back to the default working
 * directory. The constants give default values for export, image, SFTP, HL7, per-EMR identifiers
 * and worklist settings. GetCommonDirectory makes sure a shared folder exists and returns an empty
 * string when it cannot be created.
 */
using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PelvoNo;
using Newtonsoft.Json.Linq;
using Helpers;
using ResourceStrings = Helpers.ResourceStrings;

namespace MomentumControlPanel
{
    public partial class ControlPanelMainForm : System.Windows.Forms.Form
    {

        /// <summary>
        /// Form-level state flags and cached strings; the shown constructor only seeds some of them
        /// (the path strings to empty, some flags from resource integers), and the rest keep their
        /// C# defaults of false or null until other code sets them.
        /// </summary>
        bool isLoaded;
        bool isDirty;
        bool isSaving;
        bool isValidating;
        bool isRefreshing;
        bool isBusy;
        string lastExportPath;
        string lastArchivePath;
        string titleText;
        string pdfReportPathText;
        string activityLogText;
        /// <summary>
        /// Parsed JSON documents held as Newtonsoft JObject trees; nothing in the constructor
        /// assigns them, so they stay null until loaded elsewhere.
        /// </summary>
        JObject settingsJson;
        JObject hl7SettingsJson;
        string commonDirCache;
        bool isCancelRequested;
        CancellationTokenSource cancelSource;
        string startupPath;
        bool archivingEnabled;
        bool exportAllImages;
        bool exportReportOnly;
        bool hl7SftpEnabled;
        string hl7ExtensionText;
        bool webExportEnabled;
        string previousExportPath;


        #region Constants



        /// <summary>
        /// Compile-time defaults: being const, every use is inlined at compile time, so changing
        /// one needs a rebuild of each assembly that reads it.
        /// </summary>
        public const bool   m_DefaultArchivingEnabled           = false;

        /// <summary>
        /// The export scope defaults turn on only the all-images option; the all-except-report,
        /// all-except-hidden, report-only and reverse-order options start off.
        /// </summary>
        public const bool   m_DefaultExportAllImages            = true;
        public const bool   m_DefaultExportAllExceptReport      = false;
        public const bool   m_DefaultExportAllExceptHidden      = false;
        public const bool   m_DefaultExportReportOnly           = false;
        public const bool   m_DefaultExportReverseOrder         = false;


        /// <summary>
        /// Vendor-specific report handling is off by default for all three vendors listed.
        /// </summary>
        public const bool   m_DefaultSamsungMedisonReports      = false;
        public const bool   m_DefaultSamsungMedisonAccuvixReports = false;
        public const bool   m_DefaultPhilipsAffinitiReports     = false;

        public const bool   m_DefaultPDFReportForwardingEnabled = false;

        public const bool   m_DefaultSecondaryCaptureFirst      = true;

        /// <summary>
        /// HL7 output and every SFTP upload or download option start off, except the
        /// upload-settings reuse for downloads and the Obmelor-specific SFTP flags, which default
        /// to true.
        /// </summary>
        public const bool   m_DefaultHL7Enabled                 = false;
        public const bool   m_DefaultHL7SFTPEnabled             = false;
        public const bool   m_DefaultHL7SFTPDownloadEnabled     = false;
        public const bool   m_DefaultHL7SFTPDownloadUseUploadSettings = true;
        public const bool   m_DefaultHL7SFTPEnabledObmelor       = true;

        public const bool   m_DefaultHL7GlobalSFTPEnabled       = false;
        public const bool   m_DefaultHL7GlobalSFTPEnabledObmelor = true;

        public const bool   m_DefaultWebExportEnabled           = false;
        public const bool   m_DefaultUseNextGenGEFormat         = false;

        /// <summary>
        /// Export format defaults: extension "PDF" paired with list index 0, one image per page,
        /// paper size index 0 and stitched images on while cine exports stay off.
        /// </summary>
        public const string m_DefaultExportExtension            = "PDF";
        public const int    m_DefaultExportExtensionIndex       = 0;
        public const int    m_DefaultPDFImagesPerPage           = 1;
        public const bool   m_DefaultCineImageExports           = false;
        public const bool   m_DefaultStitchedImageExports       = true;
        public const bool   m_DefaultReportWorksheetsOnSinglePage = false;
        public const int    m_DefaultPDFPaperSize               = 0;
        public const bool   m_DefaultUseClownPDF                = true;

        public const bool   m_DefaultCropClinicalCine           = true;

        /// <summary>
        /// Compression defaults are plain integers (2 for JPEG, 0 for TIFF); how they map to
        /// quality settings is decided by the code that reads them.
        /// </summary>
        public const int    m_DefaultJPEGCompression            = 2;
        public const int    m_DefaultTiffCompression            = 0;


        /// <summary>
        /// Defaults to -1 rather than a valid zero-based position.
        /// </summary>
        public const int    m_DefaultEMRSystem                  = -1;

        /// <summary>
        /// SFTP connection defaults: empty host, user and password, port 22 (the standard SSH
        /// port), and two remote folders.
        /// </summary>
        public const string m_DefaultHL7SFTPHost                = "";
        public const int    m_DefaultHL7SFTPPort                = 22;
        public const string m_DefaultHL7SFTPUser                = "";
        public const string m_DefaultHL7SFTPPass                = "";
        /// <summary>
        /// Remote paths start with a forward slash because they name locations on the SFTP server,
        /// not local Windows folders.
        /// </summary>
        public const string m_DefaultHL7SFTPDestPath            = "/Production";
        public const string m_DefaultHL7SFTPIntermedPath        = "/Upload";


        public const string m_DefaultHL7MsgDir                  = "";
        /// <summary>
        /// Not const, unlike its neighbours: its value is built at run time in the constructor and
        /// may be rebased onto the base directory there.
        /// </summary>
        public      string  m_DefaultHL7MsgDirSFTP;
        public const string m_DefaultExportUNCPath              = "";
        public const string m_DefaultURLRoot                    = "http://MomentumServer/MomentumEMRLink";
        public const bool   m_DefaultExportEmbedded             = false;
        public const bool   m_DefaultExportEmbeddedObmelor       = true;
        public const bool   m_DefaultExportEmbeddedEPIC         = true;
        public const bool   m_DefaultExportEmbeddedAlso         = false;


        /// <summary>
        /// Per-EMR message file extensions; every system uses "HL7" except Centricity, which uses
        /// "HT".
        /// </summary>
        public const string m_DefaultHL7Extension               = "HL7";
        public const string m_DefaultHL7ExtensionAllscripts     = "HL7";
        public const string m_DefaultHL7ExtensionObmelor         = "HL7";
        public const string m_DefaultHL7ExtensionCentricity     = "HT";
        public const string m_DefaultHL7ExtensionECW            = "HL7";
        public const string m_DefaultHL7ExtensionMisys          = "HL7";
        public const string m_DefaultHL7ExtensionNextGen        = "HL7";
        public const string m_DefaultHL7ExtensionEPIC           = "HL7";
        public const string m_DefaultHL7ExtensionCerner         = "HL7";

        /// <summary>
        /// Generic HL7 identity defaults; each EMR block below repeats the same four fields (app
        /// title, facility, receiving app title, receiving facility) with its own values, and most
        /// leave the receiving facility empty.
        /// </summary>
        public const string m_DefaultHL7AppTitle                = "MOMENTUM";
        public const string m_DefaultHL7Facility                = "CLINIC";
        public const string m_DefaultHL7ReceivingAppTitle       = "EMR";
        public const string m_DefaultHL7ReceivingFacility       = "LAB";


        public const string m_DefaultHL7AppTitleAllscripts      = "MOMENTUM";
        public const string m_DefaultHL7FacilityAllscripts      = "DRANONOR";
        public const string m_DefaultHL7ReceivingAppTitleAllscripts = "ALLSCRIPTS";
        public const string m_DefaultHL7ReceivingFacilityAllscripts = "";

        public const string m_DefaultHL7AppTitleObmelor          = "RAD";
        public const string m_DefaultHL7FacilityObmelor          = "MOMENTUM";
        public const string m_DefaultHL7ReceivingAppTitleObmelor = "OBMELOR";
        public const string m_DefaultHL7ReceivingFacilityObmelor = "";

        public const string m_DefaultHL7AppTitleCentricity      = "MOMENTUM";
        public const string m_DefaultHL7FacilityCentricity      = "";
        public const string m_DefaultHL7ReceivingAppTitleCentricity = "LOGICIAN";
        public const string m_DefaultHL7ReceivingFacilityCentricity = "";

        public const string m_DefaultHL7AppTitleECW             = "MOMENTUM";
        public const string m_DefaultHL7FacilityECW             = "";
        public const string m_DefaultHL7ReceivingAppTitleECW    = "ECW";
        public const string m_DefaultHL7ReceivingFacilityECW    = "";

        public const string m_DefaultHL7AppTitleMisys           = "MOMENTUM";
        public const string m_DefaultHL7FacilityMisys           = "";
        public const string m_DefaultHL7ReceivingAppTitleMisys  = "MISYS";
        public const string m_DefaultHL7ReceivingFacilityMisys  = "";

        public const string m_DefaultHL7AppTitleNextGen         = "MOMENTUM";
        public const string m_DefaultHL7FacilityNextGen         = "";
        public const string m_DefaultHL7ReceivingAppTitleNextGen = "NEXTGEN";
        public const string m_DefaultHL7ReceivingFacilityNextGen = "";

        public const string m_DefaultHL7AppTitleEPIC            = "MOMENTUM";
        public const string m_DefaultHL7FacilityEPIC            = "";
        public const string m_DefaultHL7ReceivingAppTitleEPIC   = "EPIC";
        public const string m_DefaultHL7ReceivingFacilityEPIC   = "";

        public const string m_DefaultHL7AppTitleCerner          = "MOMENTUM";
        public const string m_DefaultHL7FacilityCerner          = "";
        public const string m_DefaultHL7ReceivingAppTitleCerner = "CERNER";
        public const string m_DefaultHL7ReceivingFacilityCerner = "";

        /// <summary>
        /// Obmelor MDP defaults: disabled, with empty practice, department, order type and
        /// appointment type IDs.
        /// </summary>
        public const bool   m_DefaultObmelorMDPEnabled           = false;
        public const string m_DefaultObmelorMDPPracticeID        = "";
        public const string m_DefaultObmelorMDPDepartmentID      = "";
        public const string m_DefaultObmelorMDPOrderTypes        = "";
        public const string m_DefaultObmelorMDPAppointmentTypeID = "";
        public const string m_DefaultObmelorMDPWorklistModality  = "US"; // default to Ultrasound only
        /// <summary>
        /// Stored as an int; 20000000 is within the Int32 range.
        /// </summary>
        public const int m_DefaultObmelorMDPMaxLen               = 20000000;

        
        public const string   m_DefaultInstitutionName          = "";

        #endregion



        #region Members

        /// <summary>
        /// Public default paths computed in the constructor; export, archive and PDF report paths
        /// are subfolders of the default working directory, while the activity log path is that
        /// directory itself.
        /// </summary>
        public      string  m_DefaultExportPath;
        public      string  m_DefaultArchivePath;
        public      string  m_DefaultPDFReportPath;
        public      string  m_DefaultActivityLogPath;
        public      string  m_CommonDir;

        /// <summary>
        /// Readonly, so it can only be assigned in the constructor; that is why both branches of
        /// the registry check assign it before the fallback test.
        /// </summary>
        readonly string guardianDirectory;
        readonly string hl7MessageDirectory;
        readonly string secondaryLogPath;
        readonly string proxyConfigPath;

        /// <summary>
        /// Seeded once from a resource integer in the constructor and fixed for the form's
        /// lifetime.
        /// </summary>
        readonly int emrSystemIndex;

        /// <summary>
        /// Child forms created once per main form in the constructor and kept for reuse.
        /// </summary>
        readonly AdvancedForm advancedForm;

        readonly HL7AdvancedForm hl7AdvancedForm;

        string pdfPaperSizeText;
        int jpegCompressionLevel;
        bool lastWatchdogEnabled;
        bool commonDirFlagSnapshot;


        /// <summary>
        /// Designer container that owns components needing disposal.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #endregion


        #region Controls

        /// <summary>
        /// Designer-created controls; InitializeComponent in the constructor instantiates them.
        /// </summary>
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
        private System.Windows.Forms.Button browseExportButton;
        private System.Windows.Forms.Button browseArchiveButton;
        private System.Windows.Forms.Button browsePdfButton;
        private System.Windows.Forms.Button browseActivityLogButton;
        private System.Windows.Forms.TabControl mainTabControl;
        private System.Windows.Forms.TabPage generalTabPage;
        private System.Windows.Forms.ComboBox exportExtensionComboBox;
        private System.Windows.Forms.Label exportExtensionLabel;
        private System.Windows.Forms.GroupBox exportOptionsGroup;
        private System.Windows.Forms.TextBox exportPathTextBox2;
        private System.Windows.Forms.Label exportPathLabel;
        private System.Windows.Forms.TextBox archivePathTextBox;
        private System.Windows.Forms.Label archivePathLabel;
        private System.Windows.Forms.TextBox pdfReportPathTextBox;
        private System.Windows.Forms.Label pdfReportPathLabel;
        private System.Windows.Forms.TextBox activityLogPathTextBox;
        private System.Windows.Forms.Label activityLogPathLabel;
        private System.Windows.Forms.TextBox configPathTextBox;
        private System.Windows.Forms.Label hl7MessagePathLabel;
        private System.Windows.Forms.TextBox exportPathTextBox;
        private System.Windows.Forms.Label sftpHostLabel;
        private System.Windows.Forms.TextBox sftpUserTextBox;
        private System.Windows.Forms.Label sftpUserLabel;
        private System.Windows.Forms.Button testSftpButton;
        private System.Windows.Forms.TextBox sftpPasswordTextBox;
        private System.Windows.Forms.Label sftpPasswordLabel;
        private System.Windows.Forms.TextBox sftpPortTextBox;
        private System.Windows.Forms.Label sftpPortLabel;
        private System.Windows.Forms.Label sftpDestinationLabel;
        private System.Windows.Forms.TextBox sftpDestinationTextBox;
        private System.Windows.Forms.Label sftpIntermediateLabel;
        private System.Windows.Forms.NumericUpDown sftpPortUpDown;
        private System.Windows.Forms.CheckBox exportEmbeddedCheckBox2;
        private System.Windows.Forms.CheckBox enableRecordCheckBox;
        private System.Windows.Forms.CheckBox sftpUseUploadSettingsCheckBox;
        private System.Windows.Forms.TextBox hl7ExtensionTextBox;
        private System.Windows.Forms.Label hl7ExtensionLabel;
        private System.Windows.Forms.CheckBox hl7EnabledCheckBox;
        private System.Windows.Forms.ComboBox emrSystemComboBox;
        private System.Windows.Forms.Label emrSystemLabel;
        private System.Windows.Forms.Button browseHl7MessageButton;
        private System.Windows.Forms.Button browseSftpKeyButton;
        private System.Windows.Forms.CheckBox hl7SftpGlobalCheckBox;
        private System.Windows.Forms.Button saveSettingsButton;
        private System.Windows.Forms.TabPage hl7TabPage;
        private System.Windows.Forms.GroupBox hl7OptionsGroup;
        private System.Windows.Forms.CheckBox obmelorMdpCheckBox;
        private System.Windows.Forms.CheckBox hl7AllscriptsCheckBox;
        private System.Windows.Forms.CheckBox hl7EpicCheckBox;
        private System.Windows.Forms.CheckBox hl7CernerCheckBox;
        private System.Windows.Forms.ComboBox hl7AppTitleComboBox;
        private System.Windows.Forms.Label hl7AppTitleLabel;
        private System.Windows.Forms.Button hl7ResetButton;
        private System.Windows.Forms.Button hl7TestButton;
        private System.Windows.Forms.Button hl7BrowseButton;
        private System.Windows.Forms.CheckBox pdfForwardingCheckBox;
        private System.Windows.Forms.ComboBox pdfPaperSizeComboBox;
        private System.Windows.Forms.ComboBox jpegCompressionComboBox;
        private System.Windows.Forms.ComboBox tiffCompressionComboBox;
        private System.Windows.Forms.Label pdfPaperSizeLabel;
        private System.Windows.Forms.Label jpegCompressionLabel;
        private System.Windows.Forms.Label tiffCompressionLabel;
        private System.Windows.Forms.CheckBox exportAllExceptReportCheckBox;
        private System.Windows.Forms.TextBox backupPathTextBox;
        private System.Windows.Forms.Label exportSuffixLabel;
        private System.Windows.Forms.CheckBox exportEmbeddedCheckBox;
        private System.Windows.Forms.TextBox exportUncPathTextBox;
        private System.Windows.Forms.Label exportUncPathLabel;
        private System.Windows.Forms.ComboBox imagesPerPageComboBox;
        private System.Windows.Forms.Label imagesPerPageLabel;
        private System.Windows.Forms.Button browseUncButton;
        private System.Windows.Forms.TextBox folderPathTextBox;
        private System.Windows.Forms.Label urlRootLabel;
        private System.Windows.Forms.GroupBox exportGroup;
        private System.Windows.Forms.CheckBox cineExportCheckBox;
        private System.Windows.Forms.CheckBox stitchedExportCheckBox;
        private System.Windows.Forms.TextBox institutionNameTextBox;
        private System.Windows.Forms.Label institutionNameLabel;
        private System.Windows.Forms.TabPage obmelorTabPage;
        private System.Windows.Forms.GroupBox obmelorOptionsGroup;
        private System.Windows.Forms.TextBox obmelorPracticeIdTextBox;
        private System.Windows.Forms.Label obmelorPracticeIdLabel;
        private System.Windows.Forms.TextBox obmelorDepartmentIdTextBox;
        private System.Windows.Forms.Label obmelorDepartmentIdLabel;
        private System.Windows.Forms.CheckBox obmelorEnabledCheckBox;
        private System.Windows.Forms.TextBox obmelorOrderTypesTextBox;
        private System.Windows.Forms.Label obmelorOrderTypesLabel;
        private System.Windows.Forms.TextBox obmelorAppointmentTypeTextBox;
        private System.Windows.Forms.Label obmelorAppointmentTypeLabel;
        private System.Windows.Forms.TextBox obmelorModalityTextBox;
        private System.Windows.Forms.Label obmelorModalityLabel;
        private System.Windows.Forms.TextBox obmelorMaxLengthTextBox;
        private System.Windows.Forms.Label obmelorMaxLengthLabel;
        private System.Windows.Forms.Label obmelorWorklistLabel;
        private System.Windows.Forms.TextBox obmelorWorklistTextBox;
        private System.Windows.Forms.GroupBox epicOptionsGroup;
        private System.Windows.Forms.CheckBox epicEmbeddedCheckBox;
        private System.Windows.Forms.CheckBox epicAlsoCheckBox;
        private System.Windows.Forms.CheckBox ecwOptionCheckBox;
        private System.Windows.Forms.CheckBox nextGenOptionCheckBox;
        private System.Windows.Forms.CheckBox misysOptionCheckBox;
        private System.Windows.Forms.CheckBox centricityOptionCheckBox;
        private System.Windows.Forms.CheckBox cernerOptionCheckBox;
        private System.Windows.Forms.TabPage webTabPage;
        private System.Windows.Forms.TabPage reportsTabPage;
        private System.Windows.Forms.CheckBox subfoldersCheckBox;
        private System.Windows.Forms.GroupBox optionsGroupBox;
        private System.Windows.Forms.TextBox webUrlTextBox;
        private System.Windows.Forms.Label webUrlLabel;
        private System.Windows.Forms.CheckBox limitCheckBox;
        private System.Windows.Forms.NumericUpDown imagesPerPageUpDown;
        private System.Windows.Forms.TextBox sizeTextBox;
        private System.Windows.Forms.Label sizeLabel;
        private System.Windows.Forms.TextBox unitTextBox;
        private System.Windows.Forms.Label unitLabel;
        private System.Windows.Forms.Label limitLabel;
        private System.Windows.Forms.TextBox ageTextBox;
        private System.Windows.Forms.Label ageLabel;
        private System.Windows.Forms.Button browseWebPathButton;
        private System.Windows.Forms.TextBox pathTextBox;
        private System.Windows.Forms.Label reportTemplateLabel;
        private System.Windows.Forms.ComboBox reportTemplateComboBox;
        private System.Windows.Forms.Label reportFormatLabel;
        private System.Windows.Forms.Button browseReportButton;
        private System.Windows.Forms.TextBox fileTextBox;
        private System.Windows.Forms.Label reportPathLabel;
        private System.Windows.Forms.Button browseButton;
        private System.Windows.Forms.TextBox reportNameTextBox;
        private System.Windows.Forms.Label reportNameLabel;
        private System.Windows.Forms.OpenFileDialog openFileDialog;

        #endregion


        #region Initialization

        /// <summary>
        /// Sets up defaults, controls and directory paths in a fixed order; the readonly fields
        /// must all be assigned here, and UpdateButtonStates runs last so every field is set before
        /// it is called.
        /// </summary>
        public ControlPanelMainForm()
        {
			lastExportPath = String.Empty;
			lastArchivePath = String.Empty;
			// Reads the form title and other initial values by resource ID; integer resources
			// become booleans by testing for nonzero.
			titleText = ResourceStrings.ReadString(10189);
			pdfReportPathText = String.Empty;
			activityLogText = String.Empty;
			commonDirCache = String.Empty;
			startupPath = String.Empty;
			archivingEnabled = ResourceData.ReadInt32(5572) != 0;
			hl7ExtensionText = String.Empty;
			previousExportPath = String.Empty;
			emrSystemIndex = ResourceData.ReadInt32(5576);
			pdfPaperSizeText = String.Empty;
			jpegCompressionLevel = ResourceData.ReadInt32(5580);
			lastWatchdogEnabled = ResourceData.ReadInt32(5584) != 0;

			// Default paths are built before InitializeComponent, so they are already set when the
			// control setup and InitializeDefaultPaths run.
			m_DefaultExportPath = MomentumUtilities.MomentumUtilities.CreatePath(GeneralFunctions.GetDefaultWorkingDirectory(), ResourceStrings.ReadString(17170));
			m_DefaultArchivePath = MomentumUtilities.MomentumUtilities.CreatePath(GeneralFunctions.GetDefaultWorkingDirectory(), ResourceStrings.ReadString(17185));
			m_DefaultPDFReportPath = MomentumUtilities.MomentumUtilities.CreatePath(GeneralFunctions.GetDefaultWorkingDirectory(), ResourceStrings.ReadString(17202));
			// Unlike the other defaults, the activity log path gets no subfolder appended.
			m_DefaultActivityLogPath = GeneralFunctions.GetDefaultWorkingDirectory();
			m_CommonDir = String.Empty;

			// First value for the SFTP message directory, under the default working directory; it
			// is replaced below only if the HL7 message folder exists under the base directory.
			m_DefaultHL7MsgDirSFTP = MomentumUtilities.MomentumUtilities.CreatePath(GeneralFunctions.GetDefaultWorkingDirectory(), ResourceStrings.ReadString(17225));

			// Creates the designer controls; calls that touch controls must come after this line.
			InitializeComponent();

			InitializeDefaultPaths();

			LoadFormIcon();

			// Replaces the empty placeholder set above; it stays empty if the folder could not be
			// created.
			m_CommonDir = GetCommonDirectory();

			advancedForm = new AdvancedForm();
			hl7AdvancedForm = new HL7AdvancedForm();

			ResolveStartupPath();

			// Passes three flags read from resource integers, each true when the stored value is
			// nonzero.
			ApplyFeatureFlags(ResourceData.ReadInt32(5588) != 0, ResourceData.ReadInt32(5592) != 0, ResourceData.ReadInt32(5596) != 0);

			bool result = false;

			// The base directory is read with RegGetStringValue only when RegGetDWORDValue reports
			// success for the same name; otherwise it starts as an empty string.
			if (MomentumUtilities.MomentumUtilities.RegGetDWORDValue(ResourceStrings.ReadString(6084), out result))
			{
				guardianDirectory = MomentumUtilities.MomentumUtilities.RegGetStringValue(ResourceStrings.ReadString(6084));
			}
			else
			{
				guardianDirectory = string.Empty;
			}

			// Falls back when the lookup gave nothing or points to a folder that no longer exists,
			// e.g. a failed lookup gives an empty string, so the default working directory is
			// used.
			if (string.IsNullOrEmpty(guardianDirectory) || !System.IO.Directory.Exists(guardianDirectory))
			{
				guardianDirectory = GeneralFunctions.GetDefaultWorkingDirectory();
			}

			// Derived from the resolved base directory, so it follows the fallback too.
			hl7MessageDirectory = MomentumUtilities.MomentumUtilities.CreatePath(guardianDirectory, ResourceStrings.ReadString(17252));

			// When the HL7 folder exists, the SFTP message default is rebuilt under the base
			// directory; if the base directory fell back to the default working directory, this
			// gives the same path as the earlier assignment.
			if (System.IO.Directory.Exists(hl7MessageDirectory))
			{
				m_DefaultHL7MsgDirSFTP = MomentumUtilities.MomentumUtilities.CreatePath(guardianDirectory, ResourceStrings.ReadString(17225));

				// The registry helper is called again here; ApplyDirectorySetting runs only when
				// that call returns false, with a flag read from a resource integer.
				if (!MomentumUtilities.MomentumUtilities.RegGetDWORDValue(ResourceStrings.ReadString(6084), out result))
				{
					GeneralFunctions.ApplyDirectorySetting(hl7MessageDirectory, ResourceData.ReadInt32(5600) != 0);
				}
			}

			// Both remaining readonly paths sit under the resolved base directory, whether or not
			// the HL7 folder exists.
			secondaryLogPath = MomentumUtilities.MomentumUtilities.CreatePath(guardianDirectory, ResourceStrings.ReadString(17293));

			proxyConfigPath = MomentumUtilities.MomentumUtilities.CreatePath(guardianDirectory, ResourceStrings.ReadString(17336));

			// Final step, run after every readonly field has been assigned.
			UpdateButtonStates();
        }
        #endregion

        /// <summary>
        /// Sets the window icon from an embedded manifest resource whose name is a resource string.
        /// </summary>
        private void LoadFormIcon()
        {
            // GetManifestResourceStream returns null when no resource has that name, so the null
            // check below leaves the form's existing icon in place.
            Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceStrings.ReadString(1));
            if (iconStream != null)
            {
                Icon icon = new Icon(iconStream);
                this.Icon = icon;
            }
        }

    /// <summary>
    /// Returns the shared folder path (the base common working directory joined with a
    /// resource-string subfolder), creating the folder when it is missing; on failure the user is
    /// shown a message and an empty string is returned.
    /// </summary>
    private string GetCommonDirectory()
		{
			// FullName gives the absolute path of the DirectoryInfo returned by
			// GetBaseCommonWorkingDirectory.
			string retval = MomentumUtilities.MomentumUtilities.CreatePath(GeneralFunctions.GetBaseCommonWorkingDirectory().FullName, ResourceStrings.ReadString(112));

			// An existing folder is returned as is, with no creation attempt and no message.
			if (!System.IO.Directory.Exists(retval))
			{
				// create the folder if it does not exist
				try 
				{
					var test = Directory.CreateDirectory(retval);
				} 
				catch (Exception ce) 
				{
					// The message is built from two resource strings around the failing path,
					// followed by the exception text; the path is then cleared so callers can test
					// for an empty result.
					DialogResult reply = MessageBox.Show(ResourceStrings.ReadString(143) + retval + ResourceStrings.ReadString(206) + ce.Message);
					retval = String.Empty;
				}
			}

			// Either the full path of a folder that existed or was just created, or String.Empty
			// after a failed creation.
			return retval;
		}

    }
}
