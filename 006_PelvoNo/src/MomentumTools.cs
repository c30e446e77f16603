/*
 * Holds the shared settings and working state for image export, HL7 messaging, mail, SFTP, cloud
 * storage and the Obmelor agent as public fields. The constructor fills many of these from
 * embedded integer and string resources and creates one lock object per progress event. Static
 * fields set up the Guardian service endpoint, channel factory and service wrapper once, and every
 * instance shares them. Progress events use add and remove accessors that lock, and the raisers
 * copy the delegate before they call it. Win32 file search functions are declared here, and
 * constants set the MariaDB backup schedule and retention limits.
 */
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MySql.Data.MySqlClient;
using MomentumGuardianLib;
using System.ServiceModel;
using System.Web.Security;
using System.Media;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Util;
using System.Data.Services.Client;
using EnterpriseServiceWrapper;
using EnterpriseServiceWrapper.Core;

namespace PelvoNo
{
    public partial class MomentumTools
    {
        //local constants:
        private const int FlagOne = 1;
        private const int FlagTwo = 2;
        private const string SeedTextOne = "SEED_TEXT_ONE_PLACEHOLDER";

        private const string SeedTextTwo = "SEED_TEXT_TWO_PLACEHOLDER";

        #region .: Local Member Variables :.

        //public member variables:
        public Database.DBUtils m_DBUtils;
        public Utils.DICOMSR m_SR;
        public bool m_SelectedSerAlreadySorted;
        public bool m_ShowHiddenImages;
        public bool m_ReverseOrder;
        public bool m_SortByIntSerID;
        public bool m_SortByImportOrdering;
        public List<string> m_ImageFileList;
        public List<string> m_BadImageUIDs;
        public List<string> m_CineFilenames;
        public List<string> m_WebMockupTemplate;
        public string m_WebMockupTemplateFolder;
        public string m_WebMockupTemplateFileName;
        public string m_WebMockupBaseFileName;
        /// <summary>
        /// Indexes into the working image list. They start empty, and nothing in this file checks
        /// them against m_ImageFileList, so code that reads them must check the range itself.
        /// </summary>
        public List<int> m_SelectedIndexes;
        public bool m_AlwaysIncludeReportImages;
        public List<int> m_HiddenIndexes;
        public int m_CompressionLevel;
        public int m_ThumbWidth;
        public int m_ThumbHeight;
        public bool m_BGRFlip;
        public int m_CineFrameBatchSize;
        public DICOMSharp.Logging.ILogger m_DICOMSharpLogger;
        public string m_StartupPath;
        public string m_PathToImages;
        public string m_PathToArchive;
        public bool m_MultiSelect;
        public bool m_ExcludeReportWorksheets;
        public bool m_OnlyReportWorksheets;
        public bool m_CineImageExports;
        public bool m_ReportWorksheetsOnSinglePage;
        public int m_ImagesPerPage;
        public int m_PaperSize;
        public string m_TiffCompression;
        public bool m_SecondaryCaptureFirst;
        public bool m_SamsungMedisonReports;
        public bool m_SamsungMedisonAccuvixReports;
        public bool m_PhilipsAffinitiReports;
        public bool m_CropClinicalCine; //Remove clinical text
        public bool m_CropAnonymousCine; //Remove all text
        public bool m_UseDicomUuids;
        public bool m_DebugMode;
        public string m_Mail_Login;
        public string m_Mail_Pass;
        public string m_SMTP_ServerHost;
        public bool m_SMTP_TLS;
        public int m_SMTP_Port;
        public string m_AdminSenderEmail;
        public string m_AdminErrorLogAddrs;
        public Logging.MomLogEventHandler m_MomLogHandler;        
        public string m_InstitutionName;
        public List<string> m_RedactionTemplateStrings;
        public Dictionary<string, string> m_RedactionTemplates;
        public string m_EmailLogoFile;
        /// <summary>
        /// Rectangle is a struct, so this starts as the empty rectangle (all four values zero) and
        /// not as null until something assigns it.
        /// </summary>
        public Rectangle m_EmailLogoRect;
        /// <summary>
        /// These pipe names are static, so every instance and every caller in the process uses the
        /// same names.
        /// </summary>
        public static readonly string GuardianControlPipeName = "GuardianControlPipe";
        public static readonly string GuardianPipeServiceName = "GuardianPipeService";
        /// <summary>
        /// Static readonly values are read from the embedded data once, when the type is
        /// initialized. A change to that data only shows after the process restarts.
        /// </summary>
        public static readonly int MaxLogBufferMsgShort = Support.EmbeddedData.ReadInt32(11960);
        public static readonly int MaxLogBufferMsgLong = Support.EmbeddedData.ReadInt32(11964);
        public string m_TempDir;
        public bool m_CineLicensed;
        public bool m_CineMpeg4;
        public bool m_CineAnonPreconvert;
        public bool m_DebugHL7;
        public bool m_DebugSplitHL7Exports;
        public bool m_UseClownPDF;
        public bool m_UseFoDicom;
        public bool m_NextGenGEFormat;
        public bool m_ShowCineConversionProgress;
        public bool m_ExportYearAndMonthFolders;
        //HL7 Settings:
        public string m_DiagnosticServiceSectionIDValue;
        public string m_DiagnosticServiceSectionIDField; //We allow for this to be a blank string, and provide support for it as such
        public string m_ResultStatusValue;
        public string m_USIField;
        public string m_USIValue;
        public string m_OPField;
        public string m_OPValue;
        public string m_APLField;
        public string m_APLValue;
        public string m_PlacerOrderField;
        public string m_FillerOrderField;
        public bool m_GenerateFillerOrderNumberIfEmpty;
        public bool m_GenerateOrderNumbersIfEmpty;
        public string m_ORCOBRSeqNoPrefix;
        public string m_ORCOBRFixedSeqNo;
        public string m_HL7QueueDir;
        public bool m_HL7Obmelor;
        public bool m_HL7Logician;
        public bool m_HL7NextGen;
        public bool m_HL7EPIC;
        public bool m_HL7eClinical;
        public bool m_HL7Misys;
        public bool m_HL7Cerner;
        public bool m_HL7Allscripts;
        public string m_HL7Extension;
        public bool m_HL7Embedded;
        public bool m_HL7EmbeddedAlso;
        public bool m_HL7EmbeddedZEF;
        public bool m_HL7ResultMsgMDM;
        public bool m_HL7PatientIDSSN;
        public bool m_HL7GloballyUniqueMessageFilenames;
        public bool m_HL7AllowDuplicateAccessionNum;
        public bool m_HL7eClinicalOBR;
        public bool m_HL7eClinicalOBX;
        public string m_HL7MsgDir;
        public string m_HL7ExportUNCPath;
        public string m_HL7AppTitle;
        public string m_HL7SendingFacility;
        public string m_HL7ReceivingAppTitle;
        public string m_HL7ReceivingFacility;
        public string m_ProviderMapFile;
        public bool m_ProviderMapPullFirstField;
        public string m_URLRoot;
        public int m_HL7MaxEmbeddedSize;
        public bool m_HL7StudyDateFallback;
        public bool m_HL7AllowOutOfRangeStudyDate;
        public bool m_HL7IncludeTXA;
        public bool m_HL7OrderingProviderFirstLastFormat;
        public bool m_HL7AssumeFemale;
        public bool m_HL7RequirePatientSex;
        public bool m_HL7RequireReferringPhysician;
        public bool m_HL7RequirePerformingPhysician;
        public bool m_HL7RequireAccessionNum;
        public bool m_HL7RequireStudyDesc;
        public bool m_bValidateDataFields;
        /// <summary>
        /// This endpoint, the channel factory and the service wrapper below are static, so every
        /// MomentumTools instance shares one Guardian connection setup.
        /// </summary>
        private static EndpointAddress guardianEndpoint = Support.InstanceHolder1072.ServiceEndpoint;
        // Define a ChannelFactoryProvider where the instance will be of "IGuardianWCFService" type
        private static ChannelFactoryProvider<IGuardianWCFService> guardianChannelFactory = Describer<IGuardianWCFService>.ChannelFactoryProvider;
        private static ServiceWrapper<IGuardianWCFService> guardianService = Describer<IGuardianWCFService>.ServiceWrapper;        
        public bool m_SFTPEnabled;
        public string m_SFTPHost;
        public int m_SFTPPort;
        public string m_SFTPUser;
        public string m_SFTPPass;
        public bool m_IgnoreExportedFlag;
        public string m_ExportDateFormat;
        public string m_ExportTimeFormat;
        public string m_ExportedFilesFieldDelimiter;
        public string m_ExportedFilesPersonNameDelimiter;
        public string m_ExportDescFields;
        public string m_ExportImageLabel;
        public string m_ExportReportLabel;
        public string m_ObmelorMDPAgentBaseUrl;
        public string m_ObmelorMDPAgentKey;
        public string m_ObmelorMDPAgentSecret;
        public string m_ObmelorMDPAgentToken;
        /// <summary>
        /// DateTime.MinValue is earlier than any real time, so any comparison with the current time
        /// sees the token as expired until a real expiry is stored.
        /// </summary>
        public DateTime m_ObmelorMDPAgentTokenExpiration;
        public const string conObmelorMDPAgentAPIVersion = "v1";
        public string m_ObmelorMDPPracticeId;
        public string m_ObmelorMDPDepartmentId;
        public bool m_bObmelorMDPOverrideIDs;
        public bool m_ObmelorMDPAllowOrderMatchingByPatientIDAlone;
        public bool m_ObmelorMDPAllowBlankImageTypeID;
        public bool m_ObmelorMDPLicenseMissingIDs;
        public DateTime m_ObmelorProvidersLastChecked;
        public Dictionary<string, object> m_ObmelorProvidersByProviderID;
        public Dictionary<string, object> m_ObmelorProvidersByProviderFirstInitialLastName;
        public bool m_ObmelorRefreshedWorklistDataThisPass;
        /// <summary>
        /// Holds parsed JSON from the Obmelor agent. It stays null until assigned, so readers must
        /// check for null before they index into it.
        /// </summary>
        public JToken m_ObmelorAppointments;
        public JToken m_ObmelorOrders;
        public Dictionary<string, string> m_ObmelorOrderTypes;
        public string m_CloudAccessKey;
        public string m_CloudSecretKey;
        public string m_CloudRegionName;
        public string m_CloudBucketName;
        public string m_CloudClinicSubDir;
        //private member variables:
        private ProgressStepHandler progressStep;
        private readonly object stepLock;
        private ProgressSetHandler progressSet;
        private readonly object setLock;
        private ProgressResetHandler progressReset;
        private readonly object resetLock;
        private ProgressShowHandler progressShow;
        private readonly object progressShowLock;
        private ProgressHideHandler progressHide;
        private readonly object hideLock;
        private ProgressSetMaxHandler progressSetMax;
        private readonly object progressSetMaxLock;
        private ProgressFinishedHandler progressFinished;
        private readonly object finishedLock;
        private ProgressSetMsgHandler progressSetMsg;
        private readonly object progressSetMsgLock;
        private ErrorMsgHandler errorMsg;
        private readonly object errorLock;
        private ThumbListReadyHandler thumbListReady;
        private readonly object thumbListReadyLock;
        /// <summary>
        /// Starts as null. The array and the bitmaps in it are created elsewhere, so its length and
        /// contents are not fixed here.
        /// </summary>
        private Bitmap[] thumbBitmaps;
        /// <summary>
        /// Built once when the type is initialized. A handle returned by FindFirstFile or
        /// FindFirstFileEx can be compared with this value before FindNextFile or FindClose is
        /// called.
        /// </summary>
        private static readonly IntPtr InvalidHandle = new IntPtr(Support.EmbeddedData.ReadInt32(11956));
        #endregion .: Local Member Variables :.

        #region .: MariaDB Backup Constants :.

        /// <summary>
        /// Formats backup counters as three digits, for example 7 becomes "007" and 42 becomes
        /// "042". Three digits cover the 999 upper limits below, so names stay the same width and
        /// sort correctly as text.
        /// </summary>
        public const string conMariaDbBackupDigitsFmt = "000";
        /// <summary>
        /// Starts with a backslash, so adding it to a folder path that has no trailing separator
        /// gives a proper subfolder. For example "D:\Data" gives "D:\Data\MariaDbBackup".
        /// </summary>
        public const string conMariaDbBackupRoot = "\\MariaDbBackup";
        /// <summary>
        /// With a start hour of 8 and an end hour of 18, the window spans ten hours. At 30 minutes
        /// each, that is 600 / 30 = 20 intervals.
        /// </summary>
        public const int conMariaDbBackupIntervalMins = 30;
        public const int conMariaDbBackupStartHour = 8;
        public const int conMariaDbBackupEndHour = 18;
        /// <summary>
        /// The defaults of 5 full backups and 10 incrementals lie inside the limits below: 2 to 999
        /// for backups and 5 to 999 for incrementals. A configured value can be checked against
        /// those bounds.
        /// </summary>
        public const uint conMariaDbBackupMaxBackups = 5u;
        public const uint conMariaDbBackupMaxIncrementals = 10u;
        public const uint conMariaDbBackupMaxBackupsLimit = 999u;
        public const uint conMariaDbBackupMaxIncrementalsLimit = 999u;
        /// <summary>
        /// The lower bounds keep at least two full backups and five incrementals when retention is
        /// configured.
        /// </summary>
        public const uint conMariaDbBackupMinBackupsLimit = 2u;
        public const uint conMariaDbBackupMinIncrementalsLimit = 5u;
        public const uint conMariaDbBackupMaxDataDirBackups = 10u;

        #endregion .: MariaDB Backup Constants :.

        #region .: File Search Interop :.

        /// <summary>
        /// SetLastError is true, so Marshal.GetLastWin32Error gives the Win32 error code when this
        /// call returns the invalid handle. It must be read right after the call, before another
        /// interop call replaces it.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "FindFirstFileExW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindFirstFileEx(string lpFileName, FindInfoLevel fInfoLevelId, out FindData lpFindFileData, FindSearchFilter fSearchOp, IntPtr lpSearchFilter, int dwAdditionalFlags);

        /// <summary>
        /// The simpler form of the search call. It fills FindData with the first match, and the
        /// handle it returns is used to continue the same search.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "FindFirstFileW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindFirstFile(string lpFileName, out FindData lpFindFileData);

        /// <summary>
        /// CharSet.Unicode makes the runtime look for the wide-character export first, so FindData
        /// strings are marshalled as UTF-16, the same as in the two W calls above.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "FindNextFile", CharSet = CharSet.Unicode)]
        private static extern bool FindNextFile(IntPtr hFindFile, out FindData lpFindFileData);

        /// <summary>
        /// Every valid handle from FindFirstFile or FindFirstFileEx must be passed here once when
        /// the search ends. Otherwise the Win32 search handle stays open.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "FindClose")]
        private static extern bool FindClose(IntPtr hFindFile);

        #endregion .: File Search Interop :.

        /// <summary>
        /// Fields not assigned here keep the C# defaults. For example m_PathToImages, m_DBUtils,
        /// m_SR, m_ObmelorOrderTypes and the Obmelor provider dictionaries start as null, not empty.
        /// Check them before use.
        /// </summary>
        public MomentumTools()
        {
            // Embedded integers become booleans by testing for nonzero, so any value other than 0
            // counts as true.
            m_SelectedSerAlreadySorted = Support.EmbeddedData.ReadInt32(11876) != 0;
            m_SortByIntSerID = Support.EmbeddedData.ReadInt32(11880) != 0;
            m_ImageFileList = new List<string>();
            m_BadImageUIDs = new List<string>();
            m_CineFilenames = new List<string>();
            m_WebMockupTemplate = new List<string>();
            // Defaults for text settings come from the string resources. Later configuration can
            // overwrite any of them.
            m_WebMockupTemplateFileName = Support.StringResources.ReadString(24157);
            m_WebMockupBaseFileName = Support.StringResources.ReadString(24188);
            m_SelectedIndexes = new List<int>();
            m_AlwaysIncludeReportImages = Support.EmbeddedData.ReadInt32(11884) != 0;
            m_HiddenIndexes = new List<int>();
            m_CompressionLevel = Support.EmbeddedData.ReadInt32(11888);
            m_ThumbWidth = Support.EmbeddedData.ReadInt32(11892);
            m_ThumbHeight = Support.EmbeddedData.ReadInt32(11896);
            // Many string fields are set to string.Empty instead of null. Code that joins or
            // compares them does not need a null check, but it must still treat an empty value as
            // unset.
            m_StartupPath = string.Empty;
            m_CineImageExports = Support.EmbeddedData.ReadInt32(11900) != 0;
            m_ImagesPerPage = Support.EmbeddedData.ReadInt32(11904);
            m_TiffCompression = Support.StringResources.ReadString(24223);
            m_CropClinicalCine = Support.EmbeddedData.ReadInt32(11908) != 0;
            m_UseDicomUuids = Support.EmbeddedData.ReadInt32(11912) != 0;
            m_SMTP_Port = Support.EmbeddedData.ReadInt32(11916);
            m_AdminSenderEmail = string.Empty;
            m_AdminErrorLogAddrs = string.Empty;
            m_InstitutionName = string.Empty;
            m_RedactionTemplateStrings = new List<string>();
            m_RedactionTemplates = new Dictionary<string, string>();
            m_EmailLogoFile = string.Empty;
            m_TempDir = string.Empty;
            m_UseClownPDF = Support.EmbeddedData.ReadInt32(11920) != 0;
            m_UseFoDicom = Support.EmbeddedData.ReadInt32(11924) != 0;
            m_ShowCineConversionProgress = Support.EmbeddedData.ReadInt32(11928) != 0;
            m_ExportYearAndMonthFolders = Support.EmbeddedData.ReadInt32(11932) != 0;
            m_DiagnosticServiceSectionIDValue = string.Empty;
            m_DiagnosticServiceSectionIDField = string.Empty;
            m_ResultStatusValue = string.Empty;
            m_USIField = string.Empty;
            m_USIValue = string.Empty;
            m_OPField = Support.StringResources.ReadString(3721);
            m_OPValue = string.Empty;
            m_APLField = string.Empty;
            m_APLValue = string.Empty;
            // The placer and filler order fields read the same resource, so they start with equal
            // values. Strings are immutable, so changing one later does not change the other.
            m_PlacerOrderField = Support.StringResources.ReadString(3679);
            m_FillerOrderField = Support.StringResources.ReadString(3679);
            m_ORCOBRSeqNoPrefix = string.Empty;
            m_ORCOBRFixedSeqNo = string.Empty;
            m_HL7QueueDir = string.Empty;
            m_HL7Extension = string.Empty;
            m_HL7eClinicalOBR = Support.EmbeddedData.ReadInt32(11936) != 0;
            m_HL7MsgDir = string.Empty;
            m_HL7ExportUNCPath = string.Empty;
            m_HL7AppTitle = string.Empty;
            m_HL7SendingFacility = string.Empty;
            m_HL7ReceivingAppTitle = string.Empty;
            m_HL7ReceivingFacility = string.Empty;
            m_ProviderMapFile = string.Empty;
            m_URLRoot = string.Empty;
            m_HL7StudyDateFallback = Support.EmbeddedData.ReadInt32(11940) != 0;
            m_HL7AssumeFemale = Support.EmbeddedData.ReadInt32(11944) != 0;
            m_SFTPHost = string.Empty;
            m_SFTPPort = Support.EmbeddedData.ReadInt32(11948);
            m_SFTPUser = string.Empty;
            m_SFTPPass = string.Empty;
            m_ExportDateFormat = Support.StringResources.ReadString(24230);
            m_ExportTimeFormat = Support.StringResources.ReadString(24247);
            m_ExportedFilesFieldDelimiter = Support.StringResources.ReadString(970);
            m_ExportedFilesPersonNameDelimiter = Support.StringResources.ReadString(2020);
            m_ExportDescFields = Support.StringResources.ReadString(13609);
            m_ExportImageLabel = Support.StringResources.ReadString(24260);
            m_ExportReportLabel = Support.StringResources.ReadString(24295);
            m_ObmelorMDPAgentBaseUrl = string.Empty;
            m_ObmelorMDPAgentKey = string.Empty;
            m_ObmelorMDPAgentSecret = string.Empty;
            m_ObmelorMDPAgentToken = string.Empty;
            // Both the token expiry and the time providers were last checked start at
            // DateTime.MinValue. Any check of elapsed time therefore treats them as stale on the
            // first pass.
            m_ObmelorMDPAgentTokenExpiration = DateTime.MinValue;
            m_ObmelorMDPPracticeId = string.Empty;
            m_ObmelorMDPDepartmentId = string.Empty;
            m_ObmelorProvidersLastChecked = DateTime.MinValue;
            m_CloudAccessKey = string.Empty;
            m_CloudSecretKey = string.Empty;
            m_CloudRegionName = string.Empty;
            m_CloudBucketName = string.Empty;
            m_CloudClinicSubDir = string.Empty;
            // These locks are readonly, so only a constructor can create them. Any other
            // constructor must create them too, because lock on a null object throws
            // ArgumentNullException.
            stepLock = new object();
            setLock = new object();
            resetLock = new object();
            progressShowLock = new object();
            hideLock = new object();
            progressSetMaxLock = new object();
            finishedLock = new object();
            progressSetMsgLock = new object();
            errorLock = new object();
            thumbListReadyLock = new object();
            // ServicePointManager.SecurityProtocol is a setting for the whole process. Creating
            // any instance changes the TLS protocols used by every later HttpWebRequest and
            // WebClient connection in the application domain, not just this object's connections.
            ServicePointManager.SecurityProtocol = (SecurityProtocolType)Support.EmbeddedData.ReadInt32(11952);
        }

        #region .: Namespace-wide Events :.

        /// <summary>
        /// Adding and removing handlers are serialized on stepLock. Two threads subscribing at the
        /// same time therefore cannot lose a delegate in the += or -= combine.
        /// </summary>
        public event ProgressStepHandler ProgressStep
        {
            add
            {
                lock (stepLock)
                {
                    progressStep += value;
                }
            }
            remove
            {
                lock (stepLock)
                {
                    progressStep -= value;
                }
            }
        }
        /// <summary>
        /// Copies the delegate under the lock, then calls it outside the lock. A handler that
        /// subscribes or unsubscribes during the call cannot deadlock on stepLock. Delegates are
        /// immutable, so the copy cannot become null after the check.
        /// </summary>
        protected virtual void OnProgressStep(EventArgs e)
        {
            ProgressStepHandler handler;
            lock (stepLock)
            {
                handler = progressStep;
            }
            if (handler != null)
                handler(this, e);
        }
        /// <summary>
        /// Reads the field without taking stepLock. A delegate reference is read in one atomic
        /// step, so the local copy is still a complete handler list. A subscription made at the
        /// same moment may be missed for this one step.
        /// </summary>
        public void StepProgressBar()
        {
            ProgressStepHandler handler = progressStep;
            if (handler == null)
                return;
            EventArgs e = new EventArgs();
            handler(this, e);
        }

        /// <summary>
        /// Uses the same pattern as ProgressStep, but with its own setLock. A handler being added
        /// to ProgressSet does not block ProgressStep subscribers.
        /// </summary>
        public event ProgressSetHandler ProgressSet
        {
            add
            {
                lock (setLock)
                {
                    progressSet += value;
                }
            }
            remove
            {
                lock (setLock)
                {
                    progressSet -= value;
                }
            }
        }
        /// <summary>
        /// Like OnProgressStep: the handler is taken under setLock and called after the lock is
        /// released, with the same ProgressBarSetArgs object the caller passed.
        /// </summary>
        protected virtual void OnProgressSet(ProgressBarSetArgs e)
        {
            ProgressSetHandler handler;
            lock (setLock)
            {
                handler = progressSet;
            }
            if (handler != null)
                handler(this, e);
        }
        /// <summary>
        /// The value is passed on without a range check. For example, -1 or 150 reaches subscribers
        /// as it is, so any clamping to the progress bar's range is up to the handlers. When there
        /// are no subscribers, the args object is built and then dropped.
        /// </summary>
        public void SetProgressBarVal(int iProgressVal)
        {
            ProgressBarSetArgs psa = new ProgressBarSetArgs();
            psa.NewVal = iProgressVal;
            ProgressSetHandler localpsh = progressSet;
            if (localpsh == null)
                return;
            else
                localpsh(this, psa);
        }

        /// <summary>
        /// Guarded by its own resetLock, so subscriptions to reset never contend with those for
        /// step or set.
        /// </summary>
        public event ProgressResetHandler ProgressReset
        {
            add
            {
                lock (resetLock)
                {
                    progressReset += value;
                }
            }
            remove
            {
                lock (resetLock)
                {
                    progressReset -= value;
                }
            }
        }
        /// <summary>
        /// Takes the reset handler under resetLock and calls it outside the lock. With no
        /// subscribers, it returns without doing anything.
        /// </summary>
        protected virtual void OnProgressReset(EventArgs e)
        {
            ProgressResetHandler handler;
            lock (resetLock)
            {
                handler = progressReset;
            }
            if (handler != null)
                handler(this, e);
        }
        #endregion
    }
}
