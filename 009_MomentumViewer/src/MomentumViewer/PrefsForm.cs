/*
 * Defines a Windows Forms settings dialog as a partial class. The constructor first sets three
 * boolean flags from integers read through EmbeddedData, where any nonzero value counts as true
 * and zero as false. It then builds the controls with InitializeComponent and finally calls
 * LoadIcon. The other fields hold a few state values plus references to the tabs, combo boxes,
 * check boxes, text boxes, numeric inputs and file or folder dialogs that make up the form.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Singletons;

namespace MomentumViewer
{
    public partial class PrefsForm : Form
    {
        /// <summary>
        /// This is public so code holding the form can read it. The constructor sets it from the
        /// integer read with key 29064: a stored 1 or -1 gives true, and 0 gives false.
        /// </summary>
        public bool bFreeEdition;

        public PrefsForm()
        {
            // The three flags are read before InitializeComponent, so anything that runs during
            // control setup sees the read values rather than the default false.
            bFreeEdition = (EmbeddedData.ReadInt(29064) != 0);
            // This uses the same nonzero test as bFreeEdition, with keys 29068 and 29072 for the
            // two flags.
            confirmOnExit = (EmbeddedData.ReadInt(29068) != 0);
            hardwareAcceleration = (EmbeddedData.ReadInt(29072) != 0);
            // InitializeComponent comes after the flag reads and before LoadIcon.
            this.InitializeComponent();
            // LoadIcon is called last, so it runs once InitializeComponent has finished building
            // the form.
            LoadIcon();
        }

        /// <summary>
        /// These state fields have no initializer, so until assigned the strings are null, the
        /// bools are false and the ints are 0.
        /// </summary>
        private string cachePath;
        private string databaseName;
        private string languageCode;
        private string exportFormat;
        private string formattedValue;
        private bool isLoaded;
        private bool autoSave;
        private int maxThumbnails;
        private int zoomLevel;
        private bool smoothScaling;
        /// <summary>
        /// confirmOnExit and hardwareAcceleration are the only private fields the constructor
        /// assigns. Every other private field keeps its default value after construction.
        /// </summary>
        private bool confirmOnExit;
        private bool hardwareAcceleration;
        private ToolTip helpTooltip;
        private bool rememberWindowSize;
        private bool startMaximized;
        /// <summary>
        /// This is the IContainer conventionally used by Windows Forms designer code to track the
        /// form's components.
        /// </summary>
        private IContainer components;
        private Button browseButton;
        private Button resetButton;
        /// <summary>
        /// This is one of three dialog fields, along with exportFolderDialog and keyFileDialog: two
        /// folder pickers and one file picker.
        /// </summary>
        private FolderBrowserDialog cacheFolderDialog;
        /// <summary>
        /// The tab control is declared together with four TabPage fields: generalTab, viewerTab,
        /// advancedTab and networkTab.
        /// </summary>
        private TabControl settingsTabs;
        private TabPage generalTab;
        private ComboBox themeComboBox;
        private ComboBox languageComboBox;
        private ComboBox formatComboBox;
        private ComboBox sortComboBox;
        private Label themeLabel;
        private Label languageLabel;
        private Label formatLabel;
        private Label sortLabel;
        private TabPage viewerTab;
        private CheckBox masterCheckBox;
        private CheckBox autoSaveCheck;
        private CheckBox confirmExitCheck;
        private TextBox pathTextBox2;
        private TextBox startupTextBox;
        private Label pathLabel;
        private Label startupLabel;
        private Button pathBrowseButton;
        private TextBox cacheTextBox;
        private Label cacheLabel;
        private CheckBox groupEnableCheckBox;
        private TextBox passwordTextBox;
        private TextBox heightTextBox;
        private TextBox databaseTextBox;
        private TextBox offsetYTextBox;
        private Label widthLabel;
        private Label heightLabel;
        private Label offsetXLabel;
        private Label offsetYLabel;
        private TabPage advancedTab;
        private CheckBox autoUpdateCheckBox;
        private NumericUpDown emailTimeoutUpDown;
        private TextBox emailBodyTextBox;
        private TextBox emailSubjectTextBox;
        private TextBox emailRecipientTextBox;
        private TextBox emailSenderTextBox;
        private Label logPathLabel;
        private Label proxyHostLabel;
        private Label proxyPortLabel;
        private Label proxyUserLabel;
        private Label memoryLimitLabel;
        private Label memoryUnitLabel;
        private TextBox primaryTextBox;
        private Label timeoutLabel;
        private TextBox emailHostTextBox;
        private CheckBox keepAliveCheck;
        private CheckBox verboseCheck;
        private TabPage networkTab;
        private TextBox networkNameTextBox;
        private Label networkNameLabel;
        private Label networkKeyLabel;
        private Button keyFileButton;
        private OpenFileDialog keyFileDialog;
        private CheckBox useProxyCheck;
        private TextBox hostTextBox;
        private Label keyFileLabel;
        private TextBox networkKeyTextBox;
        private Label proxyLabel;
        private TextBox pathTextBox;
        private Label proxyAddressLabel;
        private TextBox nameTextBox;
        private Label proxyPasswordLabel;
        private Label proxyTypeLabel;
        private ComboBox modeComboBox;
        private GroupBox optionsGroupBox;
        private TextBox proxyDomainTextBox;
        private Label proxyDomainLabel;
        private TextBox proxyBypassTextBox;
        private Label proxyBypassLabel;
        private TextBox proxyExceptionsTextBox;
        private Label proxyExceptionsLabel;
        private TextBox proxyAuthTextBox;
        private Label proxyAuthLabel;
        private TextBox proxyTimeoutTextBox;
        private Label proxyTimeoutLabel;
        private TextBox proxyRetryTextBox;
        private Label proxyRetryLabel;
        private TextBox proxyAgentTextBox;
        private Label proxyAgentLabel;
        private TextBox proxyRealmTextBox;
        private Label proxyRealmLabel;
        private TextBox proxyNoteTextBox;
        private Label proxyNoteLabel;
        private CheckBox cineEnabledCheckBox;
        private CheckBox cineAltCheckBox;
        /// <summary>
        /// This is one of three NumericUpDown inputs, along with emailTimeoutUpDown and
        /// cacheSizeUpDown.
        /// </summary>
        private NumericUpDown delayNumeric;
        private Label proxyCountLabel;
        private CheckBox cacheEnabledCheck;
        private CheckBox cacheCompressCheck;
        private Label cacheSizeLabel;
        private NumericUpDown cacheSizeUpDown;
        private Button clearCacheButton;
        private TextBox cacheNoteTextBox;
        private Label cacheNoteLabel;
        private FolderBrowserDialog exportFolderDialog;
        private CheckBox showHiddenCheckBox;
        private CheckBox logCheckBox;
        private CheckBox fullScreenCheck;
        private CheckBox slideshowCheck;
        private GroupBox displayGroup;
        private CheckBox wrapCheck;
        private CheckBox loopCheck;
        private CheckBox autoRotateCheck;
        private CheckBox zoomToFitCheck;
        private CheckBox thumbnailCheck;
        /// <summary>
        /// The caption text box and its label are the last of the label and text box pairs declared
        /// in this class.
        /// </summary>
        private TextBox captionTextBox;
        private Label captionLabel;
    }
}
