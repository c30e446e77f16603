/*
 * Mutable record holding a directory's full path plus its creation and modification times.
 */
using System;

namespace PelvoNo.Structures
{
    public class DirectoryInformation
    {
        public string FullPath;
        public DateTime ModifiedTime;
        public DateTime CreationTime;
    }
}
