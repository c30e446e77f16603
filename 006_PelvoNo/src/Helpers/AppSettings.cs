using System;
using System.Configuration;
using System.IO;

namespace PelvoNo
{
    /// <summary>
    /// Settings of the running program, from its configuration file.
    /// </summary>
    public static class AppSettings
    {
        /// <summary>
        /// The "LogLevel" setting: the EventLogEntryType name that log entries take, Information
        /// when unset.
        /// </summary>
        public static string LogLevelStr
        {
            get { return ConfigurationManager.AppSettings["LogLevel"] ?? "Information"; }
        }

        /// <summary>
        /// The program's folder, ending with a separator.
        /// </summary>
        public static string GetBaseDirectory()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// The Images folder beside the program, ending with a separator.
        /// </summary>
        public static string GetImageDirectory()
        {
            return Path.Combine(GetBaseDirectory(), "Images") + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// An empty holder for a private key, which LoadAKeyNIV fills.
        /// </summary>
        public static Stream GetEncodingKey64()
        {
            return new MemoryStream();
        }

        /// <summary>
        /// Reads the key from the source (which it closes) into the holder, ready to be read.
        /// </summary>
        public static void LoadAKeyNIV(Stream source, Stream key)
        {
            using (source)
            {
                source.CopyTo(key);
            }
            key.Position = 0;
        }

        /// <summary>
        /// Frees a key holder; null is allowed.
        /// </summary>
        public static void DeleteKeyStruct(Stream key)
        {
            key?.Dispose();
        }
    }
}
