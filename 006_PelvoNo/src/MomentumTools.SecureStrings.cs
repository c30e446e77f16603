using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PelvoNo
{
    public partial class MomentumTools
    {
        /// <summary>
        /// A read-only SecureString holding the text; a null text gives an empty one.
        /// </summary>
        public static SecureString ConvertToSecureString(string text)
        {
            SecureString secure = new SecureString();
            foreach (char c in text ?? string.Empty)
            {
                secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }

        /// <summary>
        /// The plain text of a SecureString; null for null.
        /// </summary>
        public static string ConvertToUnsecureString(SecureString secure)
        {
            if (secure == null)
            {
                return null;
            }
            IntPtr buffer = Marshal.SecureStringToGlobalAllocUnicode(secure);
            try
            {
                return Marshal.PtrToStringUni(buffer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(buffer);
            }
        }
    }

    /// <summary>
    /// One random source for the whole process, safe to call from any thread.
    /// </summary>
    public static class StaticRandomGenerator
    {
        private static readonly Random random = new Random();

        public static int Next()
        {
            lock (random)
            {
                return random.Next();
            }
        }
    }
}
