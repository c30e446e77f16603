/*
 * Shared definitions for the viewer: two result structs that carry the outcome of building an HL7
 * message and of finding redaction rectangles, two event-argument classes, and a static class of
 * constants and process-wide state. The static fields of Globals are one shared state for the
 * whole process: SetLastError writes strLastErrorTitle and strLastErrorMessage, which callers read
 * back after a method such as WriteTestFile returns false. Log appends to the single ErrorLog and
 * ClearLog empties it. Two extension methods turn a NameValueCollection into a URL query string
 * and let a BackgroundWorker run be awaited as a Task.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Drawing;
using System.ComponentModel;
using System.Net;
using System.Net.Security;
using PelvoNo.Logging;
using FileLog = PelvoNo.Logging.MomLog;

namespace PelvoNo
{
	/// <summary>
	/// Structure to house all return information when making an HL7 message, primarily for CreateOBXMsg
	/// </summary>
	public struct CreateHL7Ret
	{
		/// <summary>
		/// TemporaryFailure always starts false through the constructor, whatever Success is given.
		/// </summary>
		public bool Success, TemporaryFailure;
		public string CreatedHL7FileName, CreatedURL, ErrorMsg;
		public Exception Ex;
		public readonly FileLog HL7Log;
		/// <summary>
		/// Only this constructor gives empty strings and a new log; default(CreateHL7Ret) skips it
		/// and leaves Success false, the strings null and HL7Log null.
		/// </summary>
		public CreateHL7Ret(bool inp_Success = true)
		{
			Success = inp_Success;
			TemporaryFailure = false;
			CreatedHL7FileName = string.Empty;
			CreatedURL = string.Empty;
			ErrorMsg = string.Empty;
			Ex = null;
			HL7Log = new FileLog();
		}
		/// <summary>
		/// Compares Success, TemporaryFailure and the three strings in that order and stops at the
		/// first difference; Ex and HL7Log are never compared, so two results that differ only in
		/// their exception or log are equal. string.Equals is ordinal and treats null as equal only
		/// to null, so a null ErrorMsg does not equal an empty one.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj != null)
			{
				CreateHL7Ret n = (CreateHL7Ret)obj;
				if (Success == n.Success)
				{
					if (TemporaryFailure == n.TemporaryFailure)
					{
						if (string.Equals(CreatedHL7FileName, n.CreatedHL7FileName))
						{
							if (string.Equals(CreatedURL, n.CreatedURL))
							{
								return string.Equals(ErrorMsg, n.ErrorMsg);
							}
							return false;
						}
						return false;
					}
					return false;
				}
				return false;
			}
			return false;
		}
		public override int GetHashCode()
		{
			// Hashes the same five members that Equals compares, so equal values give equal
			// hashes.
			return (Success, TemporaryFailure, CreatedHL7FileName, CreatedURL, ErrorMsg).GetHashCode();
		}
		/// <summary>
		/// Both operators go through Equals(object), so the right operand is boxed on each
		/// comparison.
		/// </summary>
		public static bool operator ==(CreateHL7Ret left, CreateHL7Ret right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(CreateHL7Ret left, CreateHL7Ret right)
		{
			return !left.Equals(right);
		}
	}
	/// <summary>
	/// Structure to contain return information when finding rectangles of a redacted image, primarily for DataOps
	/// </summary>
	public struct RedactRectsRet
	{
		public Rectangle[] Rects;
		/// <summary>
		/// The rectangles as text (X, Y, width and height of each, joined by
		/// Def.strRedactRectsRetSep), and the size of the image they lie in.
		/// </summary>
		public string rectangles;
		public int imageWidth, imageHeight;
		public Media.BlacklistedDicom DicomBlacklist;
		public Bitmap Image;
		public string Manufacturer, Model, Revision;
		/// <summary>
		/// Only Rects and the four descriptive members are set here; rectangles keeps null and
		/// imageWidth and imageHeight keep 0 until a caller fills them.
		/// </summary>
		public RedactRectsRet(Rectangle[] inp_Rects)
		{
			Rects = inp_Rects;
			DicomBlacklist = new Media.BlacklistedDicom();
			Image = null;
			Manufacturer = string.Empty;
			Model = string.Empty;
			Revision = string.Empty;
		}
		/// <summary>
		/// Equality looks at the blacklist entry and the three device strings only; Rects and Image
		/// are not compared, so two results for the same device with different rectangles compare
		/// equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj != null)
			{
				RedactRectsRet n = (RedactRectsRet)obj;
				if (DicomBlacklist == n.DicomBlacklist)
				{
					if (string.Equals(Manufacturer, n.Manufacturer))
					{
						if (string.Equals(Model, n.Model))
						{
							return string.Equals(Revision, n.Revision);
						}
						return false;
					}
					return false;
				}
				return false;
			}
			return false;
		}
		public override int GetHashCode()
		{
			return (Rects, DicomBlacklist, Image, Manufacturer, Model, Revision).GetHashCode();
		}
		public static bool operator ==(RedactRectsRet left, RedactRectsRet right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(RedactRectsRet left, RedactRectsRet right)
		{
			return !left.Equals(right);
		}
	}

	public class ErrorMsgArgs : EventArgs
	{
		public string
			ErrorTitle = string.Empty,
			ErrorMessage = string.Empty;
	}

	public class ThumbListReadyArgs : EventArgs
	{
		/// <summary>
		/// The list object is created once and never replaced, so a reference a handler took
		/// earlier sees whatever a later set puts in it.
		/// </summary>
		private readonly List<Tuple<string, bool, int>> _ThumbList = new List<Tuple<string, bool, int>>();

		public List<Tuple<string, bool, int>> ThumbList
		{
			get
			{
				return _ThumbList;
			}
			set
			{
				// Setting copies the items in rather than keeping the given list; passing null
				// makes AddRange throw.
				_ThumbList.Clear();
				_ThumbList.AddRange(value);
			}
		}
	}
}
namespace PelvoNo.Constants
{
	/// <summary>
	/// For holding general program constants so they can be easily modified in one location
	/// </summary>
	public static class Globals
	{
		public const string
			MSGBOXCAPTION = "Momentum Viewer",
			SOFTWARENAME = "MomentumViewer",
			PRODUCTNAME = "Momentum",

			COMPANY_WEBSITE_URL = "https://www.company.example",
			PARENT_COMPANY_WEBSITE_URL = "https://www.parent-company.example",
			DOWNLOAD_URL = "https://app.example/download",
			MOMENTUM_CLOUD_URL = "https://cloud.example",
			SUBSCRIPTION_MANAGEMENT_URL = "https://app.example/subscription-management",
			MOMENTUM_VERSION_JSON = "https://app.example/app_version.json",
			SEVENZIP_DOWNLOAD_LINK = "https://app.example/sevenzip",
			ANDROID_UNZIP_APP_LINK = "https://play.google.com/store/apps/details?id=ru.zdevs.zarchiver",
			MAC_UNZIP_APP_LINK = "https://itunes.apple.com/us/app/the-unarchiver/id425424353?mt=12",
			IOS_UNZIP_APP_LINK = "https://itunes.apple.com/us/app/izip-zip-unzip-unrar-tool/id413971331?mt=8";

		/// <summary>
		/// The MySQL/MariaDB port when none is configured, and what the database helpers answer
		/// for a query that failed and for a server version they can't read.
		/// </summary>
		public const string DEFAULT_MYSQL_PORT = "3306";
		/// <summary>
		/// The database that DBUtils.SetConnectInfo last named; queries qualify their tables with it.
		/// </summary>
		public static string gMainDBName = string.Empty;
		/// <summary>
		/// How many times an upload to the Obmelor agent is sent while the agent asks for it again.
		/// </summary>
		public static int m_nHTTPRetries = 3;
		/// <summary>
		/// Set by a site's custom library (Syngo flowsheets); none is part of this build.
		/// </summary>
		public static bool customDLLFeatures;
		/// <summary>
		/// The worklist fields that are posted to the Obmelor agent, set by the program that shows
		/// them; null posts none of them.
		/// </summary>
		public static DemographicDisplayItem[] DemographicDisplayLookup;
		/// <summary>
		/// Set by a viewer that only shows studies (the second: from an offline copy); DBUtils then
		/// changes nothing in the database.
		/// </summary>
		public static bool StudyBrowserIsViewOnly, StudyBrowserIsOfflineViewOnly;
		/// <summary>
		/// Set to redact only the rectangles of the redaction templates, without looking for text
		/// in the image.
		/// </summary>
		public static bool bByPassOCR;

		/// <summary>
		/// A message as it is shown to the user.
		/// </summary>
		public static string GetStringForDisplay(string strMessage)
		{
			// Returns the message unchanged, null included.
			return strMessage;
		}
		public const int intQuery_UNSUCCESSFUL = -1;
		public const string strVer_UnknownDb = "Unknown";

		public static SizeF ScalingFactor;
		public static string LoggedInUserName = string.Empty;
		public static int LoggedInAccessLevel = 0;
		/// <summary>
		/// Whether routine exceptions (a failed read of a log buffer) are shown to the user.
		/// </summary>
		public static bool bRoutineExceptionNotification = false;
		/// <summary>
		/// What the viewer knows of the background services' logging: how much of their buffered
		/// logs it reads (0 nothing, 1 errors, 2 everything; the viewer's DebugLevel).
		/// </summary>
		public static class MomentumServicesCfg
		{
			public static int ServiceLogLevel = 2;
		}
		public static string strLastErrorTitle = string.Empty;
		public static string strLastErrorMessage = string.Empty;
		public static int iLastError;
		/// <summary>
		/// Starts false, and SetDefaultInvalidCertificatePromptEnabled sets it back to false;
		/// DefaultInvalidCertificatePromptEnabled holds that same default as a constant.
		/// </summary>
		public static bool InvalidCertificatePromptEnabled = false;
		public const bool DefaultInvalidCertificatePromptEnabled = false;

		/// <summary>
		/// service names
		/// </summary>
		public const string
			conLoopbackAddr = "127.0.0.1",
			conGuardianControlPipeName = "MomentumGuardian",
			conGuardianPipeServiceName = "GuardianControlPipe",
			conGuardianServiceName = "MomentumGuardian",
			conDICOMServiceName = "MomentumDICOMService",
			conMomentumServiceName = "MomentumService",
			conHL7ServiceName = "SolraNix",
			conMariaDBServiceName = "MariaDBMomentum",
			conMySql57ServiceName = "MySQL57",
			conMySql56ServiceName = "MySQL56",
			conMySql55ServiceName = "MySQL55",
			conMySqlServiceName = "MySQL";

		public const string
			conDefaultDICOMListenPort = "4006",
			conDefaultDICOMAETitle = "MOMENTUM";


		/// <summary>
		/// Registry subkeys read under the hive named by conRegHive; each doubled backslash in the
		/// source is a single separator in the path.
		/// </summary>
		public const string
			conRegHive = "HKLM",
			conGuardianServiceRegKey = "SOFTWARE\\DranoNor\\MomentumGuardian",
			conMomentumServiceRegKey = "SOFTWARE\\TorlaDor\\MomentumService",
			conDicomServiceRegKey = "SOFTWARE\\DICOMServerService",
			conHL7RegKey = "SOFTWARE\\DranoNor\\VMHL7Service",
			conMariaDBRegKey = "SOFTWARE\\Monty Program AB\\MariaDB 10.2",
			conMariaDBServiceRegKey = "SYSTEM\\CurrentControlSet\\Services\\MariaDBMomentum",
			conMySql57RegKey = "SOFTWARE\\MySQL AB\\MySQL Server 5.7",
			conMySql56RegKey = "SOFTWARE\\MySQL AB\\MySQL Server 5.6",
			conMySql55RegKey = "SOFTWARE\\MySQL AB\\MySQL Server 5.5",
			conMySql57ServiceRegKey = "SYSTEM\\CurrentControlSet\\Services\\MySQL57",
			conMySql56ServiceRegKey = "SYSTEM\\CurrentControlSet\\Services\\MySQL56",
			conMySql55ServiceRegKey = "SYSTEM\\CurrentControlSet\\Services\\MySQL55";

		//strings for JSON
		public const string conObmelorMDPAgentAPIVersion = "v1", conStrError = "Error", conFileNotFoundError = "File Not Found: ", conNothingSelected = "Nothing Selected", conInputParameterInvalidError = "Input Parameter Invalid", conNoReportsDetected = "No eligible images were selected, and no report images were detected", conMultiSelectEnabled = "Multi Select is enabled or nothing eligible: ";
		public const string conPleaseSelectImages = "please select some images to export.", conNoDBConn = "Couldn't get DB connection.";
		/// <summary>
		/// While true, StringArrayToStringPHIReduction keeps only the part of each text before its
		/// first HEADER_CHAR.
		/// </summary>
		public static bool bHidePatientInfo = false;

		public const string
			conTriggerFilenameDICOMSvcUpdateIPAddrs = "dicomservice_update_IPAddresses.txt",
			conTriggerFilenameDICOMSvcReloadLicense = "dicomservice_reload_license.txt",
			conTriggerFilenameDICOMSvcReloadConfig = "dicomservice_reload_config.txt",
			conTriggerFilenameDICOMSvcImportNewerImages = "dicomservice_import_newer_images.txt",
			conTriggerFilenameMomentumSvcReloadLicense = "momentumservice_reload_license.txt",
			conTriggerFilenameGuardianSvcReloadSettings = "guardian_reload_settings.txt";

		/// <summary>
		/// An explicit static constructor, even an empty one, makes the runtime run the static
		/// field initializers, ErrorLog among them, at the first access to the class rather than at
		/// a time of its own choosing.
		/// </summary>
		static Globals() { }

		public static void SetDefaultInvalidCertificatePromptEnabled()
		{
			InvalidCertificatePromptEnabled = false;
		}

		public static void DisableServerCertificateValidation()
		{
			// Adds a callback that accepts every server certificate for all ServicePointManager
			// connections in the process; nothing shown removes it, and each further call adds
			// another such delegate. The discard only takes the value of the compound assignment.
			_ = ServicePointManager.ServerCertificateValidationCallback += ((_, __, ___, ____) => true);
		}

		public static void SetLastError(string strTitle, string strMsg)
		{
			// A null or empty title is replaced by the localized unknown-error caption, while the
			// message is stored as given, null included.
			if (string.IsNullOrEmpty(strTitle))
			{
				strLastErrorTitle = Local.Strings.Surgery.Localization.StringTable.UnknownErrorCaption;
			}
			else
			{
				strLastErrorTitle = strTitle;
			}
			strLastErrorMessage = strMsg;
		}

		public static void SetLastError(string strMsg)
		{
			// Always uses the localized unknown-error caption as the title.
			SetLastError(null, strMsg);
		}

		/// <summary>
		/// The exception's type and message (not its inner exception) for a log line.
		/// </summary>
		public static string ErrorMsgStrFromEx(Exception ex)
		{
			// Example: a FileNotFoundException with message "x" gives "FileNotFoundException: x";
			// a null ex throws NullReferenceException.
			return ex.GetType().Name + ": " + ex.Message;
		}

		/// <summary>
		/// Writes a small file to prove its folder can be written to; false (with the last error
		/// set) when it cannot.
		/// </summary>
		public static bool WriteTestFile(string strPath)
		{
			try
			{
				// Overwrites any existing file at strPath with the product name, and the file is
				// left in place afterwards.
				File.WriteAllText(strPath, PRODUCTNAME);
				return true;
			}
			catch (Exception ex)
			{
				// Any failure, such as a missing folder or denied access, is recorded under the
				// title WriteTestFile rather than thrown.
				SetLastError("WriteTestFile", ex.Message);
				return false;
			}
		}

		public static readonly FileLog ErrorLog = new FileLog();

		public static void Log(LogLevel logLevel, string strLogEntry, string strLogEntryNoPHI, Exception ex = null)
		{
			// Each entry keeps both the full text and the text without patient information, so the
			// log can be written either way; the fourth MomLogLine argument is always empty here.
			ErrorLog.Add(new MomLogLine(logLevel, strLogEntry, strLogEntryNoPHI, string.Empty, ex));
		}

		public static void ClearLog()
		{
			ErrorLog.Clear();
		}

		/// <summary>
		/// The metadata of the database-first model dicomimagesEntities, embedded in PelvoNo, for the
		/// metadata part of its Entity Framework connection string.
		/// </summary>
		public const string MomentumModelMetadata = "res://PelvoNo/Momentum.csdl|res://PelvoNo/Momentum.ssdl|res://PelvoNo/Momentum.msl";

		/// <summary>
		/// The model's context on an Entity Framework connection string.
		/// </summary>
		public static Model.dicomimagesEntities GetMomentumContext(string connectionString)
		{
			// Each call builds a new context, which the caller owns and must dispose.
			return new Model.dicomimagesEntities(connectionString);
		}

		/// <summary>
		/// The separator between the source of a log text and its detail; the longest source a log
		/// row keeps; the short texts of a command's IPC answer and of a failed IPC channel.
		/// </summary>
		public const char HEADER_CHAR = ':';
		public const int MAX_SMALL = 60;
		public const string IPC_EVENT_SUCCESS = "Success", IPC_EVENT_ERROR = "Error", IPC_CHANNEL_FAILURE = " - IPC channel failure: ";

		/// <summary>
		/// The texts joined by ", "; while patient information is hidden, each only up to its first
		/// HEADER_CHAR, where the detail that may carry it begins.
		/// </summary>
		public static string StringArrayToStringPHIReduction(string[] texts)
		{
			// Example with bHidePatientInfo true: {"DB:timeout", "plain"} gives "DB, plain",
			// because Substring stops before the colon; with it false the texts are joined
			// unchanged. Null items pass through and string.Join writes them as empty, while a
			// null array makes Array.ConvertAll throw.
			return string.Join(", ", Array.ConvertAll(texts, t => bHidePatientInfo && t != null && t.IndexOf(HEADER_CHAR) >= 0 ? t.Substring(0, t.IndexOf(HEADER_CHAR)) : t));
		}

		/// <summary>
		/// Converts a NameValueCollection to a string with the format "key=val&key=val..."
		/// The returned string has no leading '?' nor '&'
		/// </summary>
		/// <param name="source"></param>
		/// <param name="removeEmptyEntries"></param>
		/// <returns></returns>
		public static string ToQueryString(this NameValueCollection source, bool removeEmptyEntries)
		{
			// Keys come in insertion order and each key's values in their own order; key and value
			// are both URL-encoded, so a space becomes "+". Example: a=["1",""] and b=[""] give
			// "a=1" with removeEmptyEntries true, and "a=1&a=&b=" with it false. A null collection
			// gives an empty string.
			return source == null
				? string.Empty
				: string.Join("&", source.AllKeys.Where(key => !removeEmptyEntries || source.GetValues(key).Any(str => !string.IsNullOrEmpty(str))).SelectMany(key => source.GetValues(key).Where(val => !removeEmptyEntries || !string.IsNullOrEmpty(val)).Select(val => $"{WebUtility.UrlEncode(key)}={WebUtility.UrlEncode(val)}")).ToArray());
		}

		public static Task<object> RunWorkerTaskAsync(this BackgroundWorker backgroundWorker, object workerParams = null)
		{
			TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
			// The handler is attached before the run starts, so a run that completes at once still
			// completes the task.
			backgroundWorker.RunWorkerCompleted += AsynchronousTaskWrapperOnRunWorkerCompleted;
			try
			{
				backgroundWorker.RunWorkerAsync(workerParams);
			}
			catch
			{
				// If RunWorkerAsync throws, for example InvalidOperationException while the worker
				// is busy, the handler is detached and the exception reaches the caller directly
				// instead of through the task.
				backgroundWorker.RunWorkerCompleted -= AsynchronousTaskWrapperOnRunWorkerCompleted;
				throw;
			}

			return tcs.Task;

			void AsynchronousTaskWrapperOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
			{
				// Cancelled is checked first and Error second, because reading e.Result after a
				// cancelled or failed run throws. Each branch uses a TrySet method, which leaves
				// an already completed task unchanged instead of throwing.
				if (e.Cancelled)
				{
					_ = tcs.TrySetCanceled();
				}
				else if (e.Error != null)
				{
					_ = tcs.TrySetException(e.Error);
				}
				else
				{
					_ = tcs.TrySetResult(e.Result);
				}
			}
		}
	}
}
