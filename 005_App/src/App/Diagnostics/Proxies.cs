using System;
using System.Diagnostics;
using System.ServiceModel;

namespace App.Diagnostics
{
    internal static class DiagnosticLog
    {
        internal static void Write(string message)
        {
            Trace.WriteLine(message);
        }
    }

    internal static class MessageFormatter
    {
        internal static string Concat(string str0, string str1, string str2)
        {
            return string.Concat(str0, str1, str2);
        }
    }

    internal static class ExceptionFactory
    {
        /// <summary>
        /// The refusal of an operation, sent to the caller as a fault.
        /// </summary>
        internal static Exception Create(string message)
        {
            return new FaultException(message);
        }
    }
}
