/*
 * Checks the product license, keeps its feature flags in service fields, and logs which features
 * are on; it also starts and stops log4net logging. CheckLicense calls CryptoLicenseTools and
 * copies the flags only when the check passes, then logs the features and calls
 * UpdateConfigValues. The isLicensed field keeps a failed-by-web-error state from one call to the
 * next, so a later passing check can be reported. InitLog4Net and StopLog4Net share the static log
 * field, which stops a second configure and lets logging start again after a stop.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Net;
using System.ComponentModel;

using log4net;
using log4net.Appender;
using log4net.Config;
using Newtonsoft.Json.Linq;

using PelvoNo.Logging;
using PelvoNo.Licensing;
using PelvoNo;
using MomentumIPC;

namespace MomentumDICOMService
{
    public partial class MomentumDICOMService : System.ServiceProcess.ServiceBase
    {
        private bool CheckLicense()
        {
            CryptoLicenseRet cryptoRet;

            bool ret = CryptoLicenseTools.CheckLicense(false, out cryptoRet);

            // isScheduled is set from the web exception flag whether or not the check passed, so
            // the else branch and the isLicensed update below can read it.
            isScheduled = cryptoRet.WebException;
            if (ret)
            {
                trialMode = cryptoRet.TrialMode;
                isStarted = cryptoRet.StructuredReporting;
                isStopping = cryptoRet.WebExport;
                emailImages = cryptoRet.EmailImages;
                hl7Licensed = cryptoRet.HL7Licensed;
                cineLicensed = cryptoRet.CineLicensed;
                isQueryDisabled = cryptoRet.WorklistLicensed;
                obmelorMdpLicensed = cryptoRet.ObmelorMDPLicensed;
                freeEdition = cryptoRet.FreeEdition;
            }
            else
            {
                if (isScheduled)
                {
                    string msg = "Unable to access/verify license via our web server. Server will now run using Free Edition mode.";
                    DLog(LogLevel.Info, msg, msg, "Valid: 0", DICOMEventType.LICENSING, true);
                }
            }

            // isLicensed still holds the value from the previous call here, so true together with
            // a passing check means an earlier web failure has cleared.
            if (isLicensed && ret)
            {
                string result = "License server is now available. Restart this application to use normal licensing (non Free Edition) functionality.";
                DLog(LogLevel.Info, result, result, "Valid: 1", DICOMEventType.LICENSING, true);
            }
            // Example: a failed check with a web exception gives true; a failed check for another
            // reason gives false; a passing check gives false, so the recovery message above logs
            // only once per failure.
            isLicensed = (ret == false) && isScheduled;

            if (ret)
            {
                LogLicensedFeatures();
                UpdateConfigValues();
            }

            return ret;
        }

        private void LogLicensedFeatures()
        {
            string msg = string.Empty;

            // In Free Edition the paid feature names are skipped; Email Images is the only flag
            // still listed.
            if (freeEdition)
            {
                msg += "Free Edition, ";
            }
            else
            {
                if (trialMode)
                {
                    msg += "Trial Mode, ";
                }
                else
                {
                    msg += "Version 2.0, ";
                }

                if (isStopping)
                {
                    msg += "Web Distribution, ";
                }

                if (isStarted)
                {
                    msg += "Structured Reporting, ";
                }

                if (hl7Licensed)
                {
                    msg += "HL7, ";
                }

                if (cineLicensed)
                {
                    // The cine flag is also copied into momentumTools, but only when that object
                    // exists.
                    if (Database.momentumTools != null)
                    {
                        Database.momentumTools.m_CineLicensed = cineLicensed;
                    }
                    msg += "4D Cine, ";
                }
                if (isQueryDisabled)
                {
                    msg += "Worklist Client, ";
                }
                if (obmelorMdpLicensed)
                {
                    msg += "ObmelorMDP, ";
                }
            }
            if (emailImages)
            {
                msg += "Email Images, ";
            }

            string start = "Your license includes: ";
            // Each entry ends with ", ", so the logged text keeps a trailing comma, and with no
            // features it is only the prefix.
            string str = start + msg;
            DLog(LogLevel.Info, str, str, "Valid: 1", DICOMEventType.LICENSING, true);
        }

        public void TestStart(string[] args)
        {
            // Runs the same InitializeService path without going through the service host.
            this.InitializeService(args);
        }

        public static void InitLog4Net()
        {
            if (log == null)
            {
                // The config file is read from executableDirectory/../../config.
                string logConfigFile = Path.Combine(Path.Combine(Path.Combine(MomentumDICOMService.executableDirectory, "..", ".."), "config"), "MomentumDICOMServiceLog4Net.config");
                XmlConfigurator.Configure(new FileInfo(logConfigFile));
                log = LogManager.GetLogger(typeof(MomentumDICOMService));

                try
                {
                    // Only the first RollingFileAppender found sets logFileName; a failure here is
                    // logged and logging still goes on.
                    IAppender[] appenders = LogManager.GetRepository().GetAppenders();
                    for (int i = 0; i < appenders.Length; i++)
                    {
                        RollingFileAppender fileAppender = appenders[i] as RollingFileAppender;
                        if (fileAppender != null)
                        {
                            logFileName = fileAppender.File;
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Error("Unable to get log file name: " + e.Message);
                }
            }
        }

        public static void StopLog4Net()
        {
            if (log != null)
            {
                // Shutting down the repository closes the appenders, and clearing log lets
                // InitLog4Net configure everything again.
                LogManager.GetRepository().Shutdown();
                log = null;
            }
        }
    }
}
