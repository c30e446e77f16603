/*
 * Holds one shared CustomCryptoLicense object, with the key-store paths and machine code that go
 * with it, and uses them to load, check, download, save and clear a license. InitTools builds the
 * license object, applies the validation key, derives the file paths under the common application
 * data folder and reads the machine code; almost every other method assumes that has run.
 * CheckLicense is the main path: it loads any stored license through GetLicense and grades it with
 * CheckLicenseStatus. It also asks the licensing web service about this machine code, then
 * downloads, saves and reloads a license code when one is needed. Results reach callers through
 * the boolean return value, a CryptoLicenseRet out value and text messages raised on
 * ProgressEventHandler. StopTools checks the license in and drops it, so InitTools must run again
 * before any method that uses the license field.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Reflection;
using System.Xml;
using PelvoNo.Logging;
using LogicNP.CryptoLicensing;
using Support;

namespace PelvoNo.Licensing
{
    /// <summary>
    /// Every member is static, so all callers in the process share one license object, one set of
    /// paths and one machine code.
    /// </summary>
    public static class CryptoLicenseTools
    {
        #region Private Variables

        /// <summary>
        /// Read only by SendLicenseCheckFailureProgress. A non-empty value adds a proxy detail to
        /// the connection message and raises its log level from NoLog to Debug.
        /// </summary>
        static public string ProxyServer = string.Empty;
        /// <summary>
        /// Filled by InitTools from license.MachineCode. GetLicense can replace it with
        /// ObmelorMachineCode, and CheckLicenseRequestStatus can keep a regenerated code. Every web
        /// service call sends it as the "machinecode" value.
        /// </summary>
        static public string CryptoLicenseMachineCode = string.Empty;
        /// <summary>
        /// Applied to each new license object in InitTools before anything is loaded from the key
        /// store.
        /// </summary>
        public static readonly string CryptoLicenseValidationKey = "<crypto-license-validation-key>";
        /// <summary>
        /// License code that LoadAndSaveFreeLicense saves in place of a downloaded one.
        /// </summary>
        public static readonly string CryptoFreeEditionKey = "<crypto-free-edition-key>";
        /// <summary>
        /// Read from the resource table when the type is initialized. GetLicense assigns it,
        /// together with the service URL, only to licenses that are not evaluation licenses.
        /// </summary>
        public static readonly string CryptoLicenseServiceSettingsFilePath = StringResources.ReadString(65061);
        /// <summary>
        /// Base address for every web call in this class; each call appends its own method path,
        /// such as "/GetLicense" or "/RequestLicense".
        /// </summary>
        public static readonly string CryptoLicenseServiceURL = StringResources.ReadString(65158);
        public static readonly string CryptoLicenseWebPurchaseURL = StringResources.ReadString(65283);
        /// <summary>
        /// Null until InitTools succeeds, and null again after StopTools or a failed InitTools.
        /// Most methods use it without a null check, so they require a prior successful InitTools.
        /// </summary>
        public static CustomCryptoLicense license = null;
        /// <summary>
        /// Empty until InitTools derives it. CheckLicense also uses it as the folder for its
        /// trigger files.
        /// </summary>
        public static string CryptoKeyStoreDir = string.Empty;
        /// <summary>
        /// Also blanked when the key-store folder cannot be created, so StoredLicenseExists then
        /// reports no license.
        /// </summary>
        public static string CryptoKeyStorePath = string.Empty;
        /// <summary>
        /// Its existence alone marks that a license request was sent. CheckLicense and GetLicense
        /// copy that fact into RequestSent, and ClearLicenseRequest deletes the file.
        /// </summary>
        public static string CryptoLicenseRequestFile = string.Empty;
        public static string CryptoLicenseRequestFieldsFile = string.Empty;

        #endregion

        // Event that broadcasts license status messages
        public static event LicenseProgressEvent ProgressEventHandler;

        #region Public Functions

        /// <summary>
        /// Returns at once when a license object already exists, so repeated calls keep the current
        /// license and machine code. Each step writes a label into strMethodName first, so any
        /// failure is rethrown as "Failure during &lt;label&gt;.  &lt;message&gt;", and the partly
        /// built license is dropped.
        /// </summary>
        public static void InitTools()
        {
            // A license may already be open
            if (license != null)
            {
                // Don't open it again
                return;
            }

            // Holds the label of the step in progress; the catch block puts it into the rethrown
            // message.
            string strMethodName = string.Empty;

            try
            {
                strMethodName = "Xor.Strings";
                // The object is published to the static field straight after its validation key is
                // set. If a later step throws, the catch block sets the field back to null.
                CustomCryptoLicense cryptolicense = new CustomCryptoLicense(true);

                // Apply the validation key
                cryptolicense.SetValidationKey(CryptoLicenseValidationKey);

                // The license object is now opened
                license = cryptolicense;

                // Validate folder exist
                strMethodName = "Verify license folder exists";
                // A null, empty or missing folder throws here, and the caller sees it as a failure
                // during "Verify license folder exists".
                string licensedir = Utils.Utils.GetDirectory_CommonApplicationData();
                if (string.IsNullOrEmpty(licensedir) || (!Directory.Exists(licensedir)))
                {
                    throw new Exception("Unable to get license directory " + licensedir);
                }

                strMethodName = "Set CryptoKeyStoreDir  path";
                // All four paths are joined with a literal backslash. For example, a data folder
                // of D:\Data gives D:\Data\License as the folder, and the three files sit directly
                // inside it.
                CryptoKeyStoreDir = licensedir + @"\License";

                strMethodName = "Set CryptoKeyStore path";
                CryptoKeyStorePath = CryptoKeyStoreDir + @"\Momentum.lic";

                strMethodName = "Set CryptoLicenseRequestFile path";
                CryptoLicenseRequestFile = CryptoKeyStoreDir + @"\Momentumrequest.txt";

                strMethodName = "Set CryptoLicenseRequestFieldsFile path";
                CryptoLicenseRequestFieldsFile = CryptoKeyStoreDir + @"\MomentumFields.txt";

                // Create keystore folder if needed
                if (!Directory.Exists(CryptoKeyStoreDir))
                {
                    // A failed create is swallowed. Blanking CryptoKeyStorePath makes
                    // StoredLicenseExists return false, and the key store below is then set to an
                    // empty path.
                    try
                    {
                        DirectoryInfo keystoreinfo = Directory.CreateDirectory(CryptoKeyStoreDir);
                    }
                    catch
                    {
                        CryptoKeyStorePath = string.Empty;
                    }
                }

                // Make sure permissions are set
                if (Directory.Exists(CryptoKeyStoreDir))
                {
                    // Best effort only: any exception while reading or writing the folder
                    // attributes is ignored, and initialization goes on.
                    try
                    {
                        DirectoryInfo keystoreinfo = new DirectoryInfo(CryptoKeyStoreDir);
                        // Adds the Normal flag when it is not set, keeping any attribute flags
                        // already present.
                        if ((keystoreinfo.Attributes & FileAttributes.Normal) != FileAttributes.Normal)
                        {
                            keystoreinfo.Attributes = (keystoreinfo.Attributes | FileAttributes.Normal);
                        }
                    }
                    catch
                    {

                    }
                }

                // From here on, the license loads from and saves to the key-store file rather than
                // any other storage mode.
                strMethodName = "Set license store path";

                // Specify an arbitrary file where the license should be stored
                license.LicenseStorageMode = LicenseStorageMode.ToFile;
                // This step label comes from the resource table instead of a literal.
                strMethodName = StringResources.ReadString(58707);
                license.KeyStore = CryptoKeyStorePath;

                // The machine code read here stays in CryptoLicenseMachineCode for every later web
                // call, unless GetLicense or CheckLicenseRequestStatus replaces it.
                strMethodName = "Get Local Machine code";

                // Generate machinecode if not already done
                CryptoLicenseMachineCode = license.MachineCode;

            }
            catch (Exception ex)
            {
                //close current license (in case it is in a weird state)
                license = null;
                // Throw a general message to the caller
                throw new Exception("Failure during " + strMethodName + ".  " + ex.Message);
            }
        }

        /// <summary>
        /// Invoke this method to tell CryptoGuard to use the floating/heartbeat features
        /// with a custom heartbeat handler.
        /// </summary>
        /// <param name="heartBeatHandler"></param>
        public static void SetCustomFloatingHeartBeatHandler(CryptoLicenseFloatingHeartBeatHandler heartBeatHandler)
        {
            // Without an initialized license the handler is dropped silently, so call this after
            // InitTools.
            if (license != null)
            {
                // Wraps the caller's delegate through its Invoke method, so
                // CryptoLicenseFloatingHeartBeatHandler must have the same signature as
                // FloatingHeartBeatHandler.
                license.FloatingHeartBeat = new FloatingHeartBeatHandler(heartBeatHandler.Invoke);
            }
        }

        /// <summary>
        /// Invoke this method to tell CryptoGuard to use the floating/heartbeat features
        /// with a standard heartbeat handler.
        /// </summary>
        /// <param name="heartBeatHandler"></param>
        public static void SetStandardFloatingHeartBeatHandler(FloatingHeartBeatHandler heartBeatHandler)
        {
            // Silently does nothing before InitTools, like the custom variant.
            if (license != null)
            {
                license.FloatingHeartBeat = heartBeatHandler;
            }
        }

        /// <summary>
        /// Checks the license in before dropping it. A later InitTools builds a new object and
        /// reads the machine code again.
        /// </summary>
        public static void StopTools()
        {
            if (license != null)
            {
                license.CheckIn();
                license = null;
            }
        }

        /// <summary>
        /// If the application relies on a purchased license, use this method to 
        /// obtain and save the license from a license code
        /// </summary>
        /// <param name="strLicenseCode">The license retrieved from the licensing web service</param>
        /// <returns></returns>
        public static bool SaveCryptoLicense(string strLicenseCode)
        {
            // Requires InitTools. The code is set on the license, Save writes it to the key-store
            // file, and Save's result is returned as is.
            license.LicenseCode = strLicenseCode;
            return license.Save();
        }

        /// <summary>
        /// Verify if a purchased license exists
        /// </summary>
        /// <returns></returns>
        public static bool StoredLicenseExists()
        {
            // Tests only that the file is present, not that it holds a valid license. An empty
            // path, left after a failed folder create, gives false.
            if (File.Exists(CryptoKeyStorePath))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Erase the license
        /// </summary>
        /// <returns></returns>
        public static bool ClearCryptoLicense()
        {
            // Stays false when the key-store file is absent; the license object is then left
            // unchanged.
            bool bSuccess = false;

            if (File.Exists(CryptoKeyStorePath))
            {
                bSuccess = license.Clear();
            }
            return bSuccess;
        }

        /// <summary>
        /// Deleting the request file makes later checks report RequestSent as false. Any exception
        /// from the existence test or the delete is swallowed.
        /// </summary>
        public static bool ClearLicenseRequest()
        {
            bool bSuccess = false;

            // delete existing license request
            try
            {
                if (File.Exists(CryptoLicenseRequestFile))
                {
                    File.Delete(CryptoLicenseRequestFile);
                }
            }
            catch (Exception)
            {
                bSuccess = false;
            }
            return bSuccess;
        }

        /// <summary>
        /// If using the CryptoLicensing feature, you can grand a free license.
        /// </summary>
        public static bool LoadAndSaveFreeLicense()
        {
            // Saves the built-in free-edition code through the same path as a downloaded code, so
            // it also requires InitTools.
            return SaveCryptoLicense(CryptoFreeEditionKey);
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Copies the event into a local first, so a handler removed between the null test and the
        /// call cannot cause a null invocation. Unlike the other senders, this overload always
        /// passes LogLevel.Info and true, true to the formatter.
        /// </summary>
        private static void SendLicenseProgress(string strMessage, string strDetail = "")
        {
            LicenseProgressEvent eventhandler = ProgressEventHandler;
            if (eventhandler == null)
            {
                return;
            }

            eventhandler(Utils.Utils.FormatForDebugLogging(strMessage, strDetail, LogLevel.Info, true, true));
        }

        /// <summary>
        /// Sends with an empty detail at the given level; the formatter gets false, false.
        /// </summary>
        private static void SendLicenseProgress(string strMessage, LogLevel logLevel)
        {
            SendLicenseProgress(strMessage, string.Empty, logLevel);
        }

        /// <summary>
        /// Same null-safe snapshot of the event as the other senders, but with the caller's log
        /// level.
        /// </summary>
        private static void SendLicenseProgress(string strMessage, string strDetail, LogLevel logLevel)
        {
            LicenseProgressEvent eventhandler = ProgressEventHandler;
            if (eventhandler == null)
            {
                return;
            }

            eventhandler(Utils.Utils.FormatForDebugLogging(strMessage, strDetail, logLevel, false, false));
        }

        /// <summary>
        /// Convenience overload that sends with an empty detail.
        /// </summary>
        private static void SendFloatingLicenseProgress(string strMessage, LogLevel logLevel)
        {
            SendFloatingLicenseProgress(strMessage, string.Empty, logLevel);
        }

        /// <summary>
        /// Passes the same formatter arguments as the three-argument SendLicenseProgress. The
        /// separate name marks messages about floating or failed license checks.
        /// </summary>
        private static void SendFloatingLicenseProgress(string strMessage, string strDetail = "", LogLevel logLevel = LogLevel.Info)
        {
            LicenseProgressEvent eventhandler = ProgressEventHandler;
            if (eventhandler == null)
            {
                return;
            }

            eventhandler(Utils.Utils.FormatForDebugLogging(strMessage, strDetail, logLevel, false, false));
        }

        /// <summary>
        /// With ProxyServer "proxy:8080" the text becomes "Performing web request^detail^ using
        /// proxy proxy:8080" at Debug level. With no proxy set, it is just "Performing web request"
        /// at NoLog.
        /// </summary>
        private static void SendLicenseCheckFailureProgress()
        {
            string strProxyServer = (String.IsNullOrEmpty(ProxyServer) == false) ? @"^detail^ using proxy " + ProxyServer : "";
            LogLevel logLevel = (String.IsNullOrEmpty(ProxyServer) == false) ? LogLevel.Debug : LogLevel.NoLog;
            SendFloatingLicenseProgress(@"Performing web request" + strProxyServer, logLevel);
        }

        /// <summary>
        /// Load the stored license, request or download a license from the licensing web service
        /// when needed and report the outcome
        /// </summary>
        public static bool CheckLicense(bool bWasLoggedIn, out CryptoLicenseRet CLR, bool bShowUI = false, bool bTriggerServiceReload = false, bool bTriggerDICOMReload = false)
        {
            // bPassedInitialCheck carries the running verdict and becomes the return value.
            // bLicenseDownloaded turns true only when a non-empty license code comes back from
            // DownloadLicense.
            bool bPassedInitialCheck = false;
            bool bLicenseDownloaded = false;
            CryptoLicenseRet clr = new CryptoLicenseRet();
            // RequestSent is true when a request file is left over from
            // RequestLicenseFromWebService.
            clr.RequestSent = File.Exists(CryptoLicenseRequestFile);
            clr.StatusException = string.Empty;
            // The out value is assigned first so every return path has one. Each later GetLicense
            // call replaces it with a fresh object.
            CLR = clr;

            // With a stored license, the first attempt passes ShowErrors false to GetLicense, so
            // no purchase dialog can appear yet.
            bool bStoredLicense = StoredLicenseExists();
            if (bStoredLicense)
            {
                bPassedInitialCheck = GetLicense(false, out CLR);
                // A WebException raised by activation ends the whole check at once with false.
                if (CLR.WebException)
                {
                    SendLicenseCheckFailureProgress();
                    return false;
                }
                if (bPassedInitialCheck)
                {
                    // Checked without progress messages, so most failures here stay silent and are
                    // reported by the later steps.
                    bPassedInitialCheck = CheckLicenseStatus(CLR, false);
                }
            }

            bool IsAvailable, IsInactive, IsMissing;
            // The service answers for the current machine code, and its payment and address
            // details go straight into CLR's fields. If the call fails, the private overload has
            // already reset every flag to false and both strings to empty.
            if (CheckLicenseRequestStatus(bPassedInitialCheck, out IsAvailable, out IsInactive, out IsMissing, out CLR.PaymentFailure, out CLR.PaymentMethodInvalid, out CLR.PostalCode, out CLR.CountryCode))
            {
                // A stored license whose request the service calls inactive or missing is erased,
                // and the check fails with an error message.
                if (bStoredLicense && (IsInactive || IsMissing))
                {
                    ClearCryptoLicense();
                    // The middle text depends on the reason: inactive picks one resource, and
                    // missing picks the other.
                    SendFloatingLicenseProgress(StringResources.ReadString(59001) + (IsInactive ? StringResources.ReadString(59047) : StringResources.ReadString(59032)) + StringResources.ReadString(59064), LogLevel.Error);
                    return false;
                }
            }

            // Second attempt, this time with the caller's UI choice: only when the service has
            // nothing new, a stored license exists and the first attempt failed. GetLicense may
            // then show the purchase dialog.
            if (!IsAvailable && bStoredLicense && !bPassedInitialCheck)
            {
                bPassedInitialCheck = GetLicense(bShowUI, out CLR);
                // Set by GetLicense when the user declined the purchase dialog while the trial had
                // not expired.
                if (bShowUI && CLR.ClickedExitOnTrialDialog)
                {
                    return false;
                }
                if (CLR.WebException)
                {
                    SendLicenseCheckFailureProgress();
                    return false;
                }
                if (bPassedInitialCheck)
                {
                    bPassedInitialCheck = CheckLicenseStatus(CLR, true);
                }
            }

            // When a request was sent earlier but no license is available yet, a web or fatal
            // exception recorded on CLR ends the check.
            if (!IsAvailable && CLR.RequestSent)
            {
                if (CLR.WebException || CLR.FatalException)
                {
                    return false;
                }
            }

            // The download block is entered when there is no stored license, a new one is
            // available, the check failed, or the license is an evaluation license. For a stored,
            // valid, non-evaluation license with nothing available, the whole block is skipped and
            // the earlier verdict stands.
            if (!bStoredLicense || IsAvailable || !bPassedInitialCheck || (bPassedInitialCheck && IsEvaluationLicense()))
            {
                string strLicense = string.Empty;
                // Only a ready license or a missing local one leads to an actual download. A
                // failed or evaluation stored license with nothing available passes through
                // without downloading.
                if (IsAvailable || !bStoredLicense)
                {
                    try
                    {
                        // The test !(IsAvailable && bStoredLicense) recurs below. When a stored
                        // license is replaced by a newly available one, the refresh runs quietly
                        // and most progress messages are skipped.
                        if (!(IsAvailable && bStoredLicense))
                        {
                            SendLicenseProgress(StringResources.ReadString(59133), "");
                        }
                        // Passing false leaves out the versionrequested parameter.
                        strLicense = DownloadLicense(false);
                    }
                    catch (Exception ex)
                    {
                        // Joins the outer and inner messages; for example "Timeout" with inner "No
                        // route" gives "Timeout: No route".
                        string strError = ex.Message;
                        if (ex.InnerException != null)
                        {
                            strError = strError + @": " + ex.InnerException.Message;
                        }
                        // Marks the failure as a web error, so the empty-result branch below picks
                        // the connection error text.
                        CLR.WebException = true;
                        if (!(IsAvailable && bStoredLicense))
                        {
                            SendFloatingLicenseProgress(StringResources.ReadString(59202) + strError, LogLevel.Error);
                        }
                    }

                    if (!string.IsNullOrEmpty(strLicense))
                    {
                        if (!(IsAvailable && bStoredLicense))
                        {
                            SendLicenseProgress(StringResources.ReadString(59259), LogLevel.Info);
                        }
                        // Only a non-empty code leads to the save and reload below.
                        bLicenseDownloaded = true;
                    }
                    else if (!(IsAvailable && bStoredLicense))
                    {
                        // An empty result with no exception means the service answered with no
                        // license code, which gets a different message from a network failure.
                        if (CLR.WebException)
                        {
                            SendFloatingLicenseProgress(StringResources.ReadString(59344), LogLevel.Error);
                        }
                        else
                        {
                            SendFloatingLicenseProgress(StringResources.ReadString(59744), LogLevel.Error);
                        }
                    }
                }

                if (bLicenseDownloaded)
                {
                    // A failed save is reported in both cases, with separate texts for the quiet
                    // refresh and the first install.
                    if (!SaveCryptoLicense(strLicense))
                    {
                        if (!(IsAvailable && bStoredLicense))
                        {
                            SendFloatingLicenseProgress(StringResources.ReadString(60170), LogLevel.Error);
                        }
                        else
                        {
                            SendFloatingLicenseProgress(StringResources.ReadString(60227), LogLevel.Error);
                        }
                    }
                    else
                    {
                        // The argument is evaluated before the call, so CLR.TrialMode comes from
                        // the previous CLR. The purchase dialog is allowed only when UI was
                        // requested and that earlier license was not in trial mode.
                        bPassedInitialCheck = GetLicense(bShowUI && !CLR.TrialMode, out CLR);
                        if (bPassedInitialCheck)
                        {
                            bPassedInitialCheck = CheckLicenseStatus(CLR, true);
                        }

                        if (bPassedInitialCheck)
                        {
                            if (!(IsAvailable && bStoredLicense))
                            {
                                SendLicenseProgress(StringResources.ReadString(60276), "");
                            }
                            // Tells the service the license arrived, using the machine code as it
                            // stands after GetLicense.
                            SetLicenseReceived();
                            // An expired trial that still passed returns true here, without the
                            // success messages or trigger files.
                            if (CLR.TrialExpired)
                            {
                                return bPassedInitialCheck;
                            }
                            if (!(IsAvailable && bStoredLicense))
                            {
                                if (CLR.TrialMode)
                                {
                                    SendFloatingLicenseProgress(StringResources.ReadString(60319), LogLevel.Info);
                                }
                                else if (CLR.FreeEdition)
                                {
                                    SendFloatingLicenseProgress(StringResources.ReadString(60368), LogLevel.Info);
                                }
                                else
                                {
                                    string strLicenseType = CLR.TrialMode ? StringResources.ReadString(60512) : StringResources.ReadString(60491);
                                    SendFloatingLicenseProgress(StringResources.ReadString(60533) + strLicenseType + StringResources.ReadString(60600), LogLevel.Info);
                                }
                            }
                            // Writes trigger files into the key-store folder only when the caller
                            // asks for them. A failed write is reported only outside a quiet
                            // refresh.
                            if (bTriggerServiceReload)
                            {
                                if (!Utils.Utils.WriteTriggerFile(CryptoKeyStoreDir + StringResources.ReadString(60621)) && !(IsAvailable && bStoredLicense))
                                {
                                    SendFloatingLicenseProgress(StringResources.ReadString(60692), LogLevel.Error);
                                }
                            }
                            if (bTriggerDICOMReload)
                            {
                                if (!Utils.Utils.WriteTriggerFile(CryptoKeyStoreDir + StringResources.ReadString(60922)) && !(IsAvailable && bStoredLicense))
                                {
                                    SendFloatingLicenseProgress(StringResources.ReadString(60987), LogLevel.Error);
                                }
                            }
                        }
                        else if (CLR.LoadFailed)
                        {
                            // LoadFailed means license.Load returned false after the save, so the
                            // stored file could not be read back.
                            if (IsAvailable && bStoredLicense)
                            {
                                SendFloatingLicenseProgress(StringResources.ReadString(61217) + Environment.NewLine + StringResources.ReadString(61330), LogLevel.Error);
                            }
                            else
                            {
                                SendFloatingLicenseProgress(StringResources.ReadString(61387) + Environment.NewLine + StringResources.ReadString(61330), LogLevel.Error);
                            }
                        }
                        else if (IsAvailable && bStoredLicense)
                        {
                            // The failure text includes the license status string and any
                            // StatusException detail that GetLicense gathered.
                            SendFloatingLicenseProgress(string.Concat(StringResources.ReadString(61217), Environment.NewLine, GetLicenseStatus(), @": ", CLR.StatusException), LogLevel.Error);
                        }
                        else
                        {
                            SendFloatingLicenseProgress(string.Concat(StringResources.ReadString(61387), Environment.NewLine, GetLicenseStatus(), @": ", CLR.StatusException), LogLevel.Error);
                        }
                    }
                }
            }

            // The closing message is posted only when the check passed with UI. Its text is chosen
            // by bWasLoggedIn first, then by the free edition.
            if (bPassedInitialCheck && bShowUI)
            {
                string strMessage;
                if (bWasLoggedIn)
                {
                    strMessage = StringResources.ReadString(61531);
                }
                else if (CLR.FreeEdition)
                {
                    strMessage = StringResources.ReadString(61584);
                }
                else
                {
                    strMessage = StringResources.ReadString(61661);
                }
                SendFloatingLicenseProgress(strMessage + Environment.NewLine + StringResources.ReadString(61712), LogLevel.Info);
            }

            // True means a license loaded and its status string was exactly "Valid", or the
            // purchase dialog path succeeded; the CLR flags hold the details either way.
            return bPassedInitialCheck;
        }

        // Refresh license details from the stored license
        private static bool GetLicense(bool ShowErrors, out CryptoLicenseRet CLR)
        {
            // Starts a fresh result object on each call, so no flags carry over from an earlier
            // load.
            bool bPassedInitialCheck = false;
            CryptoLicenseRet clr = new CryptoLicenseRet();
            clr.RequestSent = File.Exists(CryptoLicenseRequestFile);
            CLR = clr;

            // The settings for the licensing web service are applied only after a successful load,
            // and only to licenses that are not evaluation licenses.
            if (license.Load())
            {
                if (!license.IsEvaluationLicense())
                {
                    license.LicenseServiceURL = CryptoLicenseServiceURL;
                    license.LicenseServiceSettingsFilePath = CryptoLicenseServiceSettingsFilePath;
                }
            }
            else
            {
                // A failed load is reported through LoadFailed, and the method returns before
                // reading any status.
                CLR.LoadFailed = true;
                return false;
            }

            // Status is a flag set. The first branch accepts exactly Valid, or any value carrying
            // EvaluationExpired or Expired. GenericFailure and ActivationFailed each get their own
            // branch, and any other status returns false with no detail.
            LicenseStatus status = license.Status;
            if (status == LicenseStatus.Valid || (status & LicenseStatus.EvaluationExpired) != 0 || (status & LicenseStatus.Expired) != 0)
            {
                if (license.SubscriptionExpired)
                {
                    // The subscription end date is recorded only when the subscription has
                    // expired.
                    CLR.SubExpirationDate = license.SubscriptionExpirationDate;
                }
                // Evaluation licenses take this branch. Either expiry flag marks the trial as
                // expired, and the free-edition feature is read before deciding on the dialog.
                CLR.TrialMode = license.IsEvaluationLicense();
                if (CLR.TrialMode)
                {
                    if ((status & LicenseStatus.EvaluationExpired) != 0 || (status & LicenseStatus.Expired) != 0)
                    {
                        CLR.TrialExpired = true;
                    }
                    CLR.FreeEdition = license.IsFeatureLicensed((int)LicenseFeatures.FreeEdition, true);

                    // Purchase now instead of getting nag notification
                    if (ShowErrors && (!CLR.FreeEdition))
                    {
                        // The dialog, with the purchase URL, is shown only when errors may be
                        // shown and the license is not the free edition. Its result decides
                        // whether the check can pass.
                        bPassedInitialCheck = license.MessageBox("YOUR FREE EVALUATION PERIOD IS COMPLETE.\n Purchase Momentum now to continue using all the system functionality.\n\nYou must purchase a license before your computer is locked.\n\nWould you like to purchase momentum online now?", CryptoLicenseWebPurchaseURL);
                        if (bPassedInitialCheck)
                        {
                            // get new status flags as they may have changed after the purchase / reactivation
                            if (license.Load())
                            {
                                // After the dialog the license is loaded again, and only an exact
                                // Valid status goes on to the feature flags.
                                status = license.Status;
                                if (status == LicenseStatus.Valid)
                                {
                                    CLR.TrialMode = license.IsEvaluationLicense();
                                    bool bUpdateRequired = true;
                                    // For IsObmelorMDP licenses, passing depends on
                                    // IsObmelorUpdateRequired. When that is true, the machine code
                                    // is replaced by ObmelorMachineCode, and later service queries
                                    // and SetLicenseReceived send that value.
                                    if (license.IsObmelorMDP)
                                    {
                                        bUpdateRequired = license.IsObmelorUpdateRequired;
                                        if (bUpdateRequired)
                                        {
                                            CryptoLicenseMachineCode = license.ObmelorMachineCode;
                                        }
                                    }
                                    // The pass depends only on the Obmelor rule above. Licenses
                                    // that are not Obmelor ones pass with bUpdateRequired still
                                    // true.
                                    bPassedInitialCheck = bUpdateRequired;
                                    if (bPassedInitialCheck)
                                    {
                                        if (license.HasUserData)
                                        {
                                            CLR.UserData = license.UserData;
                                        }
                                        // The same feature flags are copied in three places in
                                        // this method, so a new feature must be added to each of
                                        // them.
                                        CLR.StructuredReporting = license.IsFeatureLicensed((int)LicenseFeatures.StructuredReporting, true);
                                        CLR.WebExport = license.IsFeatureLicensed((int)LicenseFeatures.WebExport, true);
                                        CLR.EmailImages = license.IsFeatureLicensed((int)LicenseFeatures.EmailImages, true);
                                        CLR.HL7Licensed = license.IsFeatureLicensed((int)LicenseFeatures.HL7, true);
                                        CLR.CineLicensed = license.IsFeatureLicensed((int)LicenseFeatures.Cine, true);
                                        CLR.FreeEdition = license.IsFeatureLicensed((int)LicenseFeatures.FreeEdition, true);
                                        CLR.WorklistLicensed = license.IsFeatureLicensed((int)LicenseFeatures.Worklist, true);
                                        CLR.ObmelorMDPLicensed = license.IsFeatureLicensed((int)LicenseFeatures.ObmelorMDP, true);
                                    }
                                }
                                else
                                {
                                    // A reload that is not exactly Valid fails the check even
                                    // though the user accepted the dialog.
                                    bPassedInitialCheck = false;
                                }
                            }
                        }
                        else if ((status & LicenseStatus.EvaluationExpired) == 0 && (status & LicenseStatus.Expired) == 0)
                        {
                            // Set only when the user declined and the trial still carries neither
                            // expiry flag, that is, while the trial is still running.
                            CLR.ClickedExitOnTrialDialog = true;
                        }
                    }
                    else
                    {
                        // Evaluation license with the dialog suppressed or free edition: the same
                        // Obmelor rule and feature copy apply, even when the trial has expired.
                        bool bUpdateRequired = true;
                        if (license.IsObmelorMDP)
                        {
                            bUpdateRequired = license.IsObmelorUpdateRequired;
                            if (bUpdateRequired)
                            {
                                CryptoLicenseMachineCode = license.ObmelorMachineCode;
                            }
                        }
                        // Here an expired trial can still pass; CheckLicense then returns early on
                        // TrialExpired.
                        bPassedInitialCheck = bUpdateRequired;
                        if (bPassedInitialCheck)
                        {
                            if (license.HasUserData)
                            {
                                CLR.UserData = license.UserData;
                            }
                            CLR.StructuredReporting = license.IsFeatureLicensed((int)LicenseFeatures.StructuredReporting, true);
                            CLR.WebExport = license.IsFeatureLicensed((int)LicenseFeatures.WebExport, true);
                            CLR.EmailImages = license.IsFeatureLicensed((int)LicenseFeatures.EmailImages, true);
                            CLR.HL7Licensed = license.IsFeatureLicensed((int)LicenseFeatures.HL7, true);
                            CLR.CineLicensed = license.IsFeatureLicensed((int)LicenseFeatures.Cine, true);
                            CLR.FreeEdition = license.IsFeatureLicensed((int)LicenseFeatures.FreeEdition, true);
                            CLR.WorklistLicensed = license.IsFeatureLicensed((int)LicenseFeatures.Worklist, true);
                            CLR.ObmelorMDPLicensed = license.IsFeatureLicensed((int)LicenseFeatures.ObmelorMDP, true);
                        }
                    }
                }
                else if ((status & LicenseStatus.EvaluationExpired) == 0 && (status & LicenseStatus.Expired) == 0)
                {
                    // License that is not an evaluation license and carries no expiry flag; it
                    // passes unless the Obmelor rule blocks it.
                    bool bUpdateRequired = true;
                    if (license.IsObmelorMDP)
                    {
                        bUpdateRequired = license.IsObmelorUpdateRequired;
                        if (bUpdateRequired)
                        {
                            CryptoLicenseMachineCode = license.ObmelorMachineCode;
                        }
                    }
                    bPassedInitialCheck = bUpdateRequired;
                    if (bPassedInitialCheck)
                    {
                        if (license.HasUserData)
                        {
                            CLR.UserData = license.UserData;
                        }
                        CLR.StructuredReporting = license.IsFeatureLicensed((int)LicenseFeatures.StructuredReporting, true);
                        CLR.WebExport = license.IsFeatureLicensed((int)LicenseFeatures.WebExport, true);
                        CLR.EmailImages = license.IsFeatureLicensed((int)LicenseFeatures.EmailImages, true);
                        CLR.HL7Licensed = license.IsFeatureLicensed((int)LicenseFeatures.HL7, true);
                        CLR.CineLicensed = license.IsFeatureLicensed((int)LicenseFeatures.Cine, true);
                        CLR.FreeEdition = license.IsFeatureLicensed((int)LicenseFeatures.FreeEdition, true);
                        CLR.WorklistLicensed = license.IsFeatureLicensed((int)LicenseFeatures.Worklist, true);
                        CLR.ObmelorMDPLicensed = license.IsFeatureLicensed((int)LicenseFeatures.ObmelorMDP, true);
                    }
                }
                else if ((status & LicenseStatus.Expired) != 0)
                {
                    // A non-evaluation license with the Expired flag fails and sets
                    // SubscriptionExpired. One carrying only EvaluationExpired matches neither
                    // branch, so it fails with no flag set.
                    bPassedInitialCheck = false;
                    CLR.SubscriptionExpired = true;
                }
            }
            else if ((status & LicenseStatus.GenericFailure) != 0)
            {
                System.Exception exception = license.GetException(LicenseStatus.GenericFailure);
                if (exception != null)
                {
                    // Builds StatusException from the exception message. The license code is
                    // appended when it is not an existing file path, and the inner message is
                    // appended after "InnerException=" with a resource suffix.
                    CLR.StatusException = exception.Message;
                    if (!File.Exists(license.LicenseCode))
                        CLR.StatusException += @": " + license.LicenseCode;

                    // Inner exception for understanding specific licensing failure
                    if (exception.InnerException != null)
                        CLR.StatusException += "InnerException=" + exception.InnerException.Message + StringResources.ReadString(9730);
                }
            }
            else if ((status & LicenseStatus.ActivationFailed) != 0)
            {
                System.Exception exception = license.GetException(LicenseStatus.ActivationFailed);
                if (exception != null)
                {
                    // Builds the same detail text as the GenericFailure branch.
                    CLR.StatusException = exception.Message;
                    if (!File.Exists(license.LicenseCode))
                        CLR.StatusException += @": " + license.LicenseCode;

                    // Inner exception for understanding specific licensing failure
                    if (exception.InnerException != null)
                        CLR.StatusException += "InnerException=" + exception.InnerException.Message + StringResources.ReadString(9730);

                    // Compares the exact type, so only a WebException itself sets the flag, not a
                    // subclass. CheckLicense stops early on that flag.
                    if (exception.GetType() == typeof(WebException))
                        CLR.WebException = true;
                }
            }

            return bPassedInitialCheck;
        }

        /// <summary>
        /// Once the license has been obtained, notify the licensing server that the license has
        /// been successfully received.
        /// </summary>
        public static void SetLicenseReceived()
        {
            // The address is the service base plus a suffix from the resource table. Only the
            // current machine code is sent.
            string url = CryptoLicenseServiceURL + StringResources.ReadString(61830);

            NameValueCollection nvcQuery = new NameValueCollection();
            nvcQuery.Set(@"machinecode", CryptoLicenseMachineCode);
            string result = UrlStreamReader.ExecuteUrl(url, nvcQuery);
        }

        /// <summary>
        /// Check the status of a license request
        /// </summary>
        /// <param name="IsAvailable"></param>
        /// <param name="IsInactive"></param>
        /// <param name="IsMissing"></param>
        /// <returns></returns>
        public static bool CheckLicenseRequestStatus(bool HaveValidLicense, out bool IsAvailable, out bool IsInactive, out bool IsMissing, out bool PaymentFailure, out bool PaymentMethodInvalid, out string PostalCode, out string CountryCode)
        {
            // Verify status of the license request
            if (CheckLicenseRequestStatus(out IsAvailable, out IsInactive, out IsMissing, out PaymentFailure, out PaymentMethodInvalid, out PostalCode, out CountryCode, false))
            {
                // Previously requested license exists
                if (!IsMissing || HaveValidLicense)
                {
                    // True when the service answered and either knows this machine's request or
                    // the caller already has a valid license.
                    return true;
                }
                else
                {
                    string strMachineCode;

                    // try again with new MachineCode
                    strMachineCode = CryptoLicenseMachineCode;
                    CryptoLicenseMachineCode = license.GetMachineCode(true);
                    // The new code is kept only when the service answers and no longer reports the
                    // request missing.
                    if (CheckLicenseRequestStatus(out IsAvailable, out IsInactive, out IsMissing, out PaymentFailure, out PaymentMethodInvalid, out PostalCode, out CountryCode, false))
                    {
                        if (IsMissing == false)
                        {
                            return true;
                        }
                    }

                    // did not return new machine code so restore it to previous value
                    CryptoLicenseMachineCode = strMachineCode;

                }
            }

            // False when the service cannot be reached, the reply cannot be used, or the request
            // is still missing after the retry. The out values then hold the last call's results.
            return false;
        }

        /// <summary>
        /// Check the status of a license request
        /// </summary>
        /// <param name="IsAvailable"></param>
        /// <param name="IsInactive"></param>
        /// <param name="IsMissing"></param>
        /// <returns></returns>
        private static bool CheckLicenseRequestStatus(out bool IsAvailable, out bool IsInactive, out bool IsMissing, out bool PaymentFailure, out bool PaymentMethodInvalid, out string PostalCode, out string CountryCode, bool bLockWait = false)
        {
            // Every output is reset first, so each early return and each caught failure leaves the
            // flags false and the strings empty.
            IsAvailable = false;
            IsInactive = false;
            IsMissing = false;
            PaymentFailure = false;
            PaymentMethodInvalid = false;
            PostalCode = string.Empty;
            CountryCode = string.Empty;

            string strBaseURL = CryptoLicenseServiceURL + @"/CheckLicenseRequestStatus";

            XmlNode xnData = null;
            try
            {
                NameValueCollection nvcQuery = new NameValueCollection();
                nvcQuery.Set(@"machinecode", CryptoLicenseMachineCode);

                NameValueCollection nvcParams = new NameValueCollection();
                nvcParams.Set(@"appname", Utils.Utils.GetApplicationName());
                nvcParams.Set(@"appversion", Utils.Utils.GetApplicationVersion());

                string strVersionRequested = (bLockWait) ? StringUtils.Concat(@"2", GetSoftwareRev()) : string.Empty;
                if (!String.IsNullOrEmpty(strVersionRequested))
                    nvcParams.Set(@"versionrequested", strVersionRequested);

                string strQuery = UrlStreamReader.ExecuteUrl(strBaseURL, nvcQuery, nvcParams);
                // An empty reply counts as a failed check.
                if (string.IsNullOrEmpty(strQuery))
                {
                    return false;
                }
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(strQuery);
                // Status text comes from the first child of the root element. With no root or no
                // child, the method returns false.
                xnData = doc.DocumentElement;
                if (xnData != null)
                {
                    xnData = xnData.FirstChild;
                }
                if (xnData != null)
                {
                    // These are plain substring tests on the same text, so several flags can be
                    // true at once, and any text containing a word sets its flag.
                    IsAvailable = xnData.InnerText.Contains(@"available");
                    IsInactive = xnData.InnerText.Contains(@"inactive");
                    IsMissing = xnData.InnerText.Contains(@"missing");

                    PaymentFailure = xnData.InnerText.Contains(@"paymentfailure");
                    PaymentMethodInvalid = xnData.InnerText.Contains(@"paymentmethodinvalid");

                    // A marker found at index zero is ignored because the test is loc > 0. The
                    // value starts a fixed offset after the marker, with the offset read from
                    // embedded data. It runs to a terminator character, also read from embedded
                    // data, or to the end of the text when none follows.
                    int loc = xnData.InnerText.IndexOf(StringResources.ReadString(62137));
                    if (loc > 0)
                    {
                        PostalCode = xnData.InnerText.Substring(loc + EmbeddedData.ReadInt32(18864));
                        int end = PostalCode.IndexOf((char)EmbeddedData.ReadInt32(18868));
                        if (end > 0)
                        {
                            PostalCode = PostalCode.Substring(0, end);
                        }
                    }
                    // Country code is extracted the same way, with its own marker, offset and
                    // terminator.
                    loc = xnData.InnerText.IndexOf(StringResources.ReadString(62160));
                    if (loc > 0)
                    {
                        CountryCode = xnData.InnerText.Substring(loc + EmbeddedData.ReadInt32(18884));
                        int end = CountryCode.IndexOf((char)EmbeddedData.ReadInt32(18888));
                        if (end > 0)
                        {
                            CountryCode = CountryCode.Substring(0, end);
                        }
                    }
                }
            }
            catch
            {
                // Any failure in the call or while parsing ends as false, but fields set before
                // the failure keep their values.
                xnData = null;
            }

            if (xnData == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        ///  Returns new manual license file
        /// </summary>
        /// <param name="SendAllCodes"></param>
        /// <returns></returns>
        public static string DownloadLicense(bool SendAllCodes = false)
        {
            // Returns the inner text of the first child of the root element. The result is empty
            // when the reply is empty or that node is absent.
            string strLic = string.Empty;

            string url = CryptoLicenseServiceURL + @"/GetLicense";

            NameValueCollection nvcQuery = new NameValueCollection();
            nvcQuery.Set(@"machinecode", CryptoLicenseMachineCode);

            NameValueCollection nvcParams = new NameValueCollection();
            nvcParams.Set(@"appversion", Utils.Utils.GetApplicationVersion());

            // SendAllCodes adds versionrequested in the same format as the request-status check.
            string strVersionRequested = (SendAllCodes) ? StringUtils.Concat(@"2", GetSoftwareRev()) : string.Empty;
            if (!String.IsNullOrEmpty(strVersionRequested))
                nvcParams.Set(@"versionrequested", strVersionRequested);

            string result = UrlStreamReader.ExecuteUrl(url, nvcQuery, nvcParams);
            if (string.IsNullOrEmpty(result))
            {
                return string.Empty;
            }

            XmlDocument doc = null;
            XmlNode xnData = null;
            doc = new XmlDocument();
            // Parse errors are not caught here. CheckLicense catches them and records them as
            // WebException.
            doc.LoadXml(result);
            xnData = doc.DocumentElement;
            if (xnData != null)
            {
                xnData = xnData.FirstChild;
            }
            if (xnData != null)
            {
                strLic = xnData.InnerText;
            }

            return strLic;
        }


        /// <summary>
        /// Returns the revision number of the executing assembly, with the parts separated by dots
        /// </summary>
        /// <returns></returns>
        public static string GetSoftwareRev()
        {
            Version rev = Assembly.GetExecutingAssembly().GetName().Version;
            string sRev = rev.Major.ToString();
            if (rev.Minor > 0)
            {
                sRev = sRev + @"." + rev.Minor.ToString();
            }
            if (rev.Build > 0)
            {
                sRev = sRev + @"." + rev.Build.ToString();
            }
            if (rev.Revision > 0)
            {
                sRev = sRev + @"." + rev.Revision.ToString();
            }
            return sRev;
        }

        public static bool RequestLicenseFromWebService(string strLastName, string strFirstName, string strEmail, string strPhone, string strOrgName, string strEMRSystem, string strUSVendor, string strUSModel, string strIdentifier)
        {
            bool bSuccess = false;

            // An empty identifier is sent as "UNK".
            if (string.IsNullOrEmpty(strIdentifier))
            {
                strIdentifier = @"UNK";
            }

            // The form sends contact details, the EMR product, the app name and version, and the
            // machine code; the strUSVendor value goes under the "licensetype" key.
            string url = CryptoLicenseServiceURL + @"/RequestLicense";
            NameValueCollection nvcParams = new NameValueCollection();
            nvcParams.Set(@"lastname", strLastName);
            nvcParams.Set(@"firstname", strFirstName);
            nvcParams.Set(@"phone", strPhone);
            nvcParams.Set(@"emrproduct", strEMRSystem);
            nvcParams.Set(@"licensetype", strUSVendor);
            nvcParams.Set(StringResources.ReadString(62290), strUSModel);
            nvcParams.Set(@"appname", Utils.Utils.GetApplicationName());
            nvcParams.Set(@"appversion", Utils.Utils.GetApplicationVersion());
            nvcParams.Set(@"emailaddress", strEmail);
            nvcParams.Set(@"HospitalName", strOrgName);
            nvcParams.Set(@"identifier", strIdentifier);
            nvcParams.Set(@"machinecode", CryptoLicenseMachineCode);

            string result = UrlStreamReader.ExecuteUrl(url, nvcParams);
            // Any non-empty reply counts as success; the reply text itself is not examined.
            if (!String.IsNullOrEmpty(result))
            {
                bSuccess = true;
                if (!File.Exists(CryptoLicenseRequestFile))
                {
                    // The request file marks that a request was sent, and CheckLicense reads that
                    // as RequestSent. It is written only once and holds just a fixed header.
                    File.WriteAllText(CryptoLicenseRequestFile, "License request fields sent: ");
                }
            }

            return bSuccess;
        }

        public static bool IsEvaluationLicense()
        {
            // Requires InitTools; it dereferences the shared license.
            return license.IsEvaluationLicense();
        }

        #endregion

        #region License Status Functions

        public static string GetLicenseErrorMsg()
        {
            string msg = string.Empty;

            // Returns the message of the exception for the current status only when the license
            // reports a status exception. Otherwise the result is empty.
            if (!string.IsNullOrEmpty(license.StatusException))
            {
                System.Exception exception = license.GetException(license.Status);
                if (exception != null)
                    msg = exception.Message;
            }

            return msg;
        }

        /// <summary>
        /// Get the status as it relates to CryptoLicenes
        /// </summary>
        /// <returns></returns>
        public static bool CheckLicenseStatus(CryptoLicenseRet CLR, bool bShowProgress = false)
        {
            // Grades the status string with an ordered chain of tests: an exact "Valid" match
            // first, then substring tests in turn. The order matters because one string can
            // contain several of these words. Only an exact "Valid" returns true. With
            // bShowProgress false, most branches return false silently, but the "Exception" branch
            // always posts its message.
            bool StatusSuccess = false;

            // Status
            string strStatus = GetLicenseStatus();
            if (!string.IsNullOrEmpty(strStatus))
            {
                // Matching uses the trimmed copy, while messages show the untrimmed status.
                string strStatusSrc = strStatus.Trim();

                // Status exception
                string strStatusException = CustomCryptoLicense.GetStatusExceptionDebugDetail();
                // Combines the debug detail with CLR.StatusException, joined by ": " when both are
                // present.
                if (!string.IsNullOrEmpty(CLR.StatusException))
                {
                    if (!string.IsNullOrEmpty(strStatusException))
                    {
                        strStatusException = string.Concat(strStatusException, @": ");
                    }
                    strStatusException = string.Concat(strStatusException, CLR.StatusException);
                }

                if (string.Equals(strStatusSrc, @"Valid"))
                {
                    StatusSuccess = true;
                }
                // Licensing exception
                else if (strStatusSrc.Contains(@"Exception"))
                {
                    CLR.FatalException = false;
                    SendFloatingLicenseProgress("License Exception\r\nContact system administrator.", LogLevel.Error);
                }
                // Detailed licensing options error
                else if (strStatusSrc.Contains(@"Error"))
                {
                    if (!bShowProgress)
                    {
                        return false;
                    }
                    SendFloatingLicenseProgress(@"License Error.\r\n" + strStatus, LogLevel.Error);
                }
                else if (strStatusSrc.Contains(StringResources.ReadString(62530)))
                {
                    if (!bShowProgress)
                    {
                        return false;
                    }
                    // A status exception that mentions "Valid" is taken as a connection problem
                    // and reported through the web-request message.
                    if (!strStatusException.Trim().Contains(@"Valid"))
                    {
                        SendFloatingLicenseProgress(StringResources.ReadString(62658) + strStatus, LogLevel.Error);
                    }
                    else
                    {
                        SendLicenseCheckFailureProgress();
                    }
                }
                else if (strStatusSrc.Contains(@"EvaluationCompleted"))
                {
                    if (!bShowProgress)
                    {
                        return false;
                    }
                    SendFloatingLicenseProgress(CLR.TrialMode ? StringResources.ReadString(62799) : "Momentum Evaluation Completed\r\nPurchase license to proceed.", LogLevel.Error);
                }
                else if (!string.IsNullOrEmpty(strStatusException)) // Additional message for unexpected condition  
                {
                    if (strStatusException.Trim().Contains(@"Valid"))
                    {
                        // WebException is set before the silent return, so CheckLicense can still
                        // stop on it when no progress is shown.
                        CLR.WebException = true;
                        if (!bShowProgress)
                        {
                            return false;
                        }
                        SendLicenseCheckFailureProgress();
                    }
                    else
                    {
                        if (!bShowProgress)
                        {
                            return false;
                        }
                        SendFloatingLicenseProgress(StringResources.ReadString(62842) + strStatus, LogLevel.Error);
                    }
                }
                else if (!strStatusSrc.Contains(@"Valid"))
                {
                    // Remaining non-Valid statuses are reported unless they contain a word from
                    // the resource table. A status that contains "Valid" without matching exactly
                    // returns false with no message.
                    if (!strStatusSrc.Contains(StringResources.ReadString(62883)))
                    {
                        if (!bShowProgress)
                        {
                            return false;
                        }
                        SendFloatingLicenseProgress(StringResources.ReadString(62842) + strStatus, LogLevel.Error);
                    }
                }
            }

            return StatusSuccess;
        }

        /// <summary>
        /// Retrieve the license status as a string
        /// </summary>
        /// <returns></returns>
        public static string GetLicenseStatus()
        {
            if (string.IsNullOrEmpty(license.StatusException))
            {
                // An empty status exception gives a fixed resource string instead of the enum name
                // of the status.
                return StringResources.ReadString(62910);
            }
            else
            {
                return license.Status.ToString();
            }
        }

        /// <summary>
        /// Get all possible machine codes that can be generated for various CryptoLicensing protection levels
        /// </summary>
        public static System.Collections.Generic.List<string> GetAllPossibleMachineCodes()
        {
            // Null means either no license or a failure inside the library call, so callers must
            // handle null.
            if (license == null)
            {
                return null;
            }

            try
            {
                return license.GetAllPossibleMachineCodes();
            }
            catch
            {

            }

            return null;

        }

        public static string FormatUserData(string strUserData)
        {
            string str = strUserData;
            // Expects at least one comma, with a colon in the first part. "Ward:12,Clinic" gives
            // "Clinic", a newline, "Ward", a resource separator and "12". Input without a comma or
            // a colon throws IndexOutOfRangeException, and extra parts are ignored.
            string[] arr = str.Split(',');
            string str1 = arr[0];
            string[] arr2 = str1.Split(':');

            return String.Concat(arr[1], Environment.NewLine, arr2[0], StringResources.ReadString(688), arr2[1]);
        }
        #endregion
    }
}
