/*
 * Two holder classes expose static fields, shared process-wide, for a log4net logger and a splash
 * form.
 */
#pragma warning disable 1591

namespace Singletons
{
    internal sealed class LoggerHolder
    {
        /// <summary>
        /// Starts null until something assigns it.
        /// </summary>
        internal static log4net.ILog Log;
    }

    internal sealed class SplashScreenHolder
    {
        internal static SplashScreenThreaded.SplashScreenForm SplashForm;
    }
}
