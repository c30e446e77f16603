/*
 * Mutable record of a file's full path and timestamps; unset times stay DateTime.MinValue.
 */
using System;

namespace PelvoNo.Structures
{
    public class FileInformation
    {
        public string FullPath;
        public DateTime CreationTime;
        public DateTime ModifiedTime;
    }
}
