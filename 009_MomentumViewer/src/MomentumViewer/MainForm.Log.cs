/*
 * Sets up and shuts down log4net for the main window, records the rolling log file paths of three
 * services and of this application, and forwards DICOMSharp log messages to the shared logger.
 * InitLog4Net loads each service config in turn and reads the first RollingFileAppender after each
 * load. It loads the application's own config last, so that configuration stays in effect. Errors
 * from the service steps are held in strings and written out only once the logger exists. The same
 * partial class also holds a lock-free event accessor, a zoom-based scroll step and DPI capture
 * during control scaling.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using PelvoNo;
using PelvoNo.Constants;
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Shared logger, null until InitLog4Net creates it and reset to null by StopLog4Net, so
        /// every use first checks it for null.
        /// </summary>
        private static ILog log;
        /// <summary>
        /// File of the first RollingFileAppender found after loading this application's config; it
        /// stays empty if there is none or if reading the appenders fails.
        /// </summary>
        public static string m_LogFileName = string.Empty;
        /// <summary>
        /// These service paths are set only when the matching config file exists and holds a
        /// RollingFileAppender; otherwise they keep their previous value.
        /// </summary>
        public static string m_DicomSvcLogFile = string.Empty;
        public static string m_BackgroundSvcLogFile = string.Empty;
        public static string m_HL7SvcLogFile = string.Empty;
        public static string m_DatabaseLogFile = string.Empty;

        /// <summary>
        /// Custom accessors update the backing delegate without a lock, so handlers can be added or
        /// removed from any thread.
        /// </summary>
        public event ThumbnailImageEventHandler OnImageSizeChanged
        {
            add
            {
                ThumbnailImageEventHandler thumbnailImageEventHandler = this.imageSizeChanged;
                ThumbnailImageEventHandler source;
                do
                {
                    source = thumbnailImageEventHandler;
                    ThumbnailImageEventHandler eventHandler = (ThumbnailImageEventHandler)Delegate.Combine((Delegate)source, (Delegate)value);
                    // The field is swapped only if it still holds the snapshot; if another thread
                    // changed it meanwhile, the returned value differs and the loop retries with
                    // that newer delegate.
                    thumbnailImageEventHandler = Interlocked.CompareExchange<ThumbnailImageEventHandler>(ref this.imageSizeChanged, eventHandler, source);
                }
                while ((object)thumbnailImageEventHandler != (object)source);
            }
            remove
            {
                ThumbnailImageEventHandler thumbnailImageEventHandler = this.imageSizeChanged;
                ThumbnailImageEventHandler source;
                do
                {
                    source = thumbnailImageEventHandler;
                    // Removing a handler that is not present leaves the delegate unchanged, so the
                    // exchange succeeds and the loop ends after one pass.
                    ThumbnailImageEventHandler eventHandler = (ThumbnailImageEventHandler)Delegate.Remove((Delegate)source, (Delegate)value);
                    thumbnailImageEventHandler = Interlocked.CompareExchange<ThumbnailImageEventHandler>(ref this.imageSizeChanged, eventHandler, source);
                }
                while ((object)thumbnailImageEventHandler != (object)source);
            }
        }

        private int ScrollStep
        {
            // Step grows linearly with zoom: trackbar value 0 gives 32, value 3 gives 128.
            get { return 32 * (this.zoomTrackBar.Value + 1); }
        }

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            // 96 DPI is the fallback when a Graphics cannot be created, which gives a scale factor
            // of 1.0.
            double num1 = 96.0;
            double num2 = 96.0;
            try
            {
                using (Graphics graphics = this.CreateGraphics())
                {
                    num1 = (double)graphics.DpiX;
                    num2 = (double)graphics.DpiY;
                }
            }
            catch (Exception ex)
            {
                // The dialog appears only while isMediaPlaying is false; setting it to true stops
                // later failures from showing it again.
                if (!this.isMediaPlaying)
                {
                    this.isMediaPlaying = true;
                    MessageBox.Show("Error retrieving the DPI Setting of this operating window[" + ex.Message);
                }
            }
            // Ratio to 96 DPI, for example 144 DPI gives 1.5 and 120 DPI gives 1.25.
            this.baseFontSize.Width = (float)(num1 / 96.0);
            this.baseFontSize.Height = (float)(num2 / 96.0);
            // The factor is published globally before the base class scales the child controls.
            PelvoNo.Constants.Globals.ScalingFactor = this.baseFontSize;
            base.ScaleControl(factor, specified);
        }

        public static void InitLog4Net()
        {
            // An existing logger means setup already ran, so repeated calls do not reconfigure
            // log4net.
            if (MainForm.log != null)
                return;
            // Config file names are joined directly onto this folder path.
            string str1 = CommonLib.GetCommonAppDataPath() + Constants.ConfigConstants.LogConfigFolder;
            string str2 = string.Empty;
            string str3 = string.Empty;
            try
            {
                // If this file is missing, the step is skipped without any error.
                string str4 = str1 + "DICOMSvc.exe.log4net.config";
                if (File.Exists(str4))
                {
                    XmlConfigurator.Configure(new FileInfo(str4));
                    try
                    {
                        foreach (IAppender appender in LogManager.GetRepository().GetAppenders())
                        {
                            if (appender is RollingFileAppender rollingFileAppender)
                            {
                                // Only the first RollingFileAppender is taken, and the loop stops
                                // there.
                                MainForm.m_DicomSvcLogFile = rollingFileAppender.File;
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error is kept in a string rather than logged, because the logger may
                        // not exist yet at this point.
                        str3 = "::InitLog4Net() encountered an Error reading the appenders" + ex.Message;
                    }
                }
            }
            catch (Exception ex)
            {
                str2 = "::InitLog4Net() encountered an Error" + ex.Message;
            }
            string empty1 = string.Empty;
            string empty2 = string.Empty;
            try
            {
                // Same load-and-read pattern for the background service, with its own deferred
                // error strings.
                string str5 = str1 + "BackgroundSvc.exe.log4net.config";
                if (File.Exists(str5))
                {
                    XmlConfigurator.Configure(new FileInfo(str5));
                    try
                    {
                        foreach (IAppender appender in LogManager.GetRepository().GetAppenders())
                        {
                            if (appender is RollingFileAppender rollingFileAppender)
                            {
                                MainForm.m_BackgroundSvcLogFile = rollingFileAppender.File;
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        empty2 = "::InitLog4Net() encountered an Error reading the appenders" + ex.Message;
                    }
                }
            }
            catch (Exception ex)
            {
                empty1 = "::InitLog4Net() encountered an Error" + ex.Message;
            }
            string empty3 = string.Empty;
            string empty4 = string.Empty;
            try
            {
                // Same pattern for the HL7 service.
                string str6 = str1 + "HL7Svc.exe.log4net.config";
                if (File.Exists(str6))
                {
                    XmlConfigurator.Configure(new FileInfo(str6));
                    try
                    {
                        foreach (IAppender appender in LogManager.GetRepository().GetAppenders())
                        {
                            if (appender is RollingFileAppender rollingFileAppender)
                            {
                                MainForm.m_HL7SvcLogFile = rollingFileAppender.File;
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        empty4 = "::InitLog4Net() encountered an Error reading the appenders" + ex.Message;
                    }
                }
            }
            catch (Exception ex)
            {
                empty3 = "::InitLog4Net() encountered an Error" + ex.Message;
            }
            try
            {
                // The application's own config is named after the AppDomain friendly name, the
                // executable's file name for the default domain, so "MomentumViewer.exe" maps to
                // "MomentumViewer.exe.log4net.config".
                XmlConfigurator.Configure(new FileInfo(CommonLib.GetCommonAppDataPath() + Constants.ConfigConstants.LogConfigFolder + AppDomain.CurrentDomain.FriendlyName + ".log4net.config"));
                // The logger is created only after Configure returns; if Configure throws, log
                // stays null and the catch below writes nothing.
                MainForm.log = LogManager.GetLogger(typeof(MainForm));
                try
                {
                    foreach (IAppender appender in LogManager.GetRepository().GetAppenders())
                    {
                        if (appender is RollingFileAppender rollingFileAppender)
                        {
                            MainForm.m_LogFileName = rollingFileAppender.File;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The logger exists by now, so an appender error is logged directly instead of
                    // being deferred.
                    MainForm.log.Info("::InitLog4Net() encountered an Error reading the appenders" + ex.Message);
                }
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                // Marks startup in the log with the full assembly name.
                MainForm.log.Debug(executingAssembly.FullName + " Entered.");
            }
            catch (Exception ex)
            {
                ILog logger = MainForm.log;
                if (logger != null)
                    logger.Info("Error during Logging Config : " + ex.Message);
            }
            // Deferred service errors are written in order, DICOM first; each is dropped silently
            // if the logger was never created.
            if (!string.IsNullOrWhiteSpace(str2))
            {
                ILog logger = MainForm.log;
                if (logger != null)
                    logger.Info(str2);
            }
            if (!string.IsNullOrWhiteSpace(str3))
            {
                ILog logger = MainForm.log;
                if (logger != null)
                    logger.Info(str3);
            }
            if (!string.IsNullOrWhiteSpace(empty1))
            {
                ILog logger = MainForm.log;
                if (logger != null)
                    logger.Info(empty1);
            }
            if (!string.IsNullOrWhiteSpace(empty2))
            {
                ILog logger = MainForm.log;
                if (logger != null)
                    logger.Info(empty2);
            }
            if (!string.IsNullOrWhiteSpace(empty3))
            {
                ILog logger = MainForm.log;
                if (logger != null)
                    logger.Info(empty3);
            }
            if (!string.IsNullOrWhiteSpace(empty4))
            {
                ILog logger = MainForm.log;
                // Returning here matches the other branches, because nothing follows this last
                // check.
                if (logger == null)
                    return;
                logger.Info(empty4);
            }
        }

        /// <summary>
        /// Shutting down the repository closes its appenders, and clearing log lets InitLog4Net run
        /// again while later DicomLog calls do nothing.
        /// </summary>
        public static void StopLog4Net()
        {
            if (MainForm.log == null)
                return;
            LogManager.GetRepository().Shutdown();
            MainForm.log = (ILog)null;
        }

        /// <summary>
        /// Maps DICOMSharp levels to the matching log4net methods and swallows any exception, so
        /// logging never throws back into the caller.
        /// </summary>
        private void DicomLog(DICOMSharp.Logging.LogLevel level, string message)
        {
            try
            {
                if (level == DICOMSharp.Logging.LogLevel.FATAL)
                {
                    if (MainForm.log == null)
                        return;
                    MainForm.log.Fatal(message);
                }
                else if (level == DICOMSharp.Logging.LogLevel.ERROR)
                {
                    if (MainForm.log == null)
                        return;
                    MainForm.log.Error(message);
                }
                else if (level == DICOMSharp.Logging.LogLevel.DEBUG)
                {
                    ILog logger = MainForm.log;
                    if (logger == null)
                        return;
                    logger.Debug(message);
                }
                else
                {
                    // Any level other than the four mapped ones ends up here and is discarded, as
                    // are all messages while no logger exists.
                    if (level != DICOMSharp.Logging.LogLevel.INFORMATIONAL || MainForm.log == null)
                        return;
                    MainForm.log.Info(message);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
