using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Management;
using System.Threading;
using System.Text.RegularExpressions;
using DICOMSharp.Util;
using DICOMSharp.Logging;
using PelvoNo.Structures;
using DICOMSharp.Data;

namespace PelvoNo
{
    public partial class MomentumTools
    {
        #region File/Folder Utils
        /// <summary>
        /// Helper function for making a temp filename from the current date and time.
        /// </summary>
        /// <returns></returns>
        public static string GetTempFileName()
        {
            int pid;
            Process currentProcess = Process.GetCurrentProcess();
            pid = currentProcess.Id;
            DateTime now = DateTime.Now;
            string[] dirTemp = new string[5];
            // The fields are not zero-padded, so the name length varies. Within one process the
            // name only changes once per second. Only a name is built; no file or folder is
            // created.
            dirTemp[0] = now.Year.ToString() + "-" + now.Month.ToString() + "-" + now.Day.ToString();
            dirTemp[1] = "-";
            dirTemp[2] = now.Hour.ToString() + "-" + now.Minute.ToString() + "-" + now.Second.ToString();
            dirTemp[3] = "-";
            // The process id keeps names apart when two processes build one in the same second.
            dirTemp[4] = pid.ToString();
            return String.Concat(dirTemp);
        }

        /// <summary>
        /// Filter file names for specified endings with no data comparison (default)
        /// </summary>
        /// <param name="directory">The directory to recursively look in.</param>
        /// <param name="nameFilters">Name filters separated by ","</param>
        /// <param name="searchOption">Search top level or recursively</param>
        /// <returns></returns>
        public static string[] FindFilesFiltered(string directory, string nameFilters, SearchOption searchOption)
        {
            return FindFilesFiltered(directory, nameFilters, searchOption, DateTime.MinValue);
        }

        /// <summary>
        /// Filter file names for specified endings with date comparison.
        /// </summary>
        /// <param name="directory">Directory to recursively search</param>
        /// <param name="nameFilters">Name filters separated by ","</param>
        /// <param name="searchOption">Search only this directory or recursively</param>
        /// <param name="newerThanDate">Only return files newer than this date.</param>
        /// <returns></returns>
        public static string[] FindFilesFiltered(string directory, string nameFilters, SearchOption searchOption, DateTime newerThanDate)
        {
            if (!Directory.Exists(directory))
            {
                return new string[0];
            }

            IEnumerable<string> extensions = nameFilters.Split(new char[] { ',' },
                StringSplitOptions.RemoveEmptyEntries)
                .Where(f => !string.IsNullOrWhiteSpace(f))
                .Select(f => f.Trim());

            // Each entry is non-empty here because blank ones were removed and the rest trimmed,
            // so f[0] always exists.
            IEnumerable<string> notExtensions = extensions.Where(f => f[0] == '!');

            extensions = extensions.Except(notExtensions);
            if (extensions.Count() == 0)
            {
                // When the list holds only exclusions, such as "!tmp", every file is searched and
                // the exclusions alone filter the result.
                extensions = new string[] { "*" };
            }

            IEnumerable<string> ignoredNames = notExtensions.Select(f => f.Substring(1));
            // The text after each "!" is used as a regular expression, not a wildcard. It is
            // joined with "|" and matched unanchored against the file name without its folder, so
            // it excludes any name containing a match.
            Regex ignoredFilter = new(string.Join("|", ignoredNames.ToArray()));

            List<Thread> myThreads = new();
            // Worker threads add to this bag concurrently, so the returned array has no guaranteed
            // order.
            ConcurrentBag<string> bagOut = new();
            bool hasIgnoredFilters = notExtensions.Count() > 0;
            // DateTime.MinValue means no date filter, which is what the shorter overload passes.
            bool needDateComparison = newerThanDate != DateTime.MinValue;
            foreach (string extension in extensions)
            {
                // Each extension gets its own thread. The foreach variable is a fresh copy per
                // iteration, so each lambda keeps its own pattern.
                Thread myThread = new(() =>
                {
                    try
                    {
                        // Files found before an unreadable or vanished folder is reached are kept.
                        foreach (string file in Directory.EnumerateFiles(directory, extension, searchOption))
                        {
                            if (needDateComparison && File.GetCreationTime(file) < newerThanDate)
                            {
                                continue;
                            }

                            // The regex is only consulted when at least one "!" entry was given.
                            if (hasIgnoredFilters && ignoredFilter.IsMatch(Path.GetFileName(file)))
                            {
                                continue;
                            }

                            bagOut.Add(file);
                        }
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                    {
                        // The scan for this pattern stops at a folder that cannot be read.
                    }
                });
                myThreads.Add(myThread);
                myThread.Start();
            }
            foreach (Thread myThread in myThreads)
            {
                myThread.Join(); //wait for the threads to all finish.
            }

            return bagOut.ToArray();
        }

        /// <summary>
        /// Fastest way to get file listing (file emuming)
        /// </summary>
        /// <param name="path">Path to search</param>
        /// <param name="startDT">date/time, if not MinValue, 
        /// then creation time of directories must be greater than this value</param>
        /// <param name="files">All files in directories recursively from given directory</param>
        /// <param name="directories">List of subdirectories at given path</param>
        /// <param name="dicomHandler">Handler to deal with dicom images</param>
        /// <param name="dicomLogger">gets messages from image processing</param>
        /// <param name="loadPixelData">Whether to load pixel data from dicom images</param>
        /// <param name="makeFileList">Whether to make a list of files, 
        /// turn off to just have a recursive function that calls the dicom loader on wanted files</param>
        /// <returns></returns>
        public static bool FindNextFilePInvokeRecursive(string path, DateTime startDT,
            out List<FileInformation> files,
            out List<DirectoryInformation> directories,
            FileUtil.ImageAddedHandler? dicomHandler = null,
            ILogger? dicomLogger = null,
            bool loadPixelData = false,
            bool makeFileList = true)
        {
            List<FileInformation> processFiles = [];
            List<DirectoryInformation> processDirectories = [];
            IntPtr findHandle = InvalidHandle;
            bool needDateComparison = startDT != DateTime.MinValue;
            try
            {
                // Failure here, for example a missing or unreadable path, gives false with both
                // outputs null, so callers must check the return value before using them.
                findHandle = FindFirstFile(path + @"\*", out FindData findData);
                if (findHandle == InvalidHandle)
                {
                    files = null;
                    directories = null;
                    return false;
                }
                do
                {
                    // "." and ".." must be skipped, or the walk would recurse into the same folder
                    // or its parent without end.
                    if (findData.FileName != "." && findData.FileName != "..")
                    {
                        string fullPath = path + @"\" + findData.FileName;
                        if ((findData.Attributes & FileAttributes.Directory) != 0)
                        {
                            // Hidden directories are neither listed nor descended into.
                            if ((findData.Attributes & FileAttributes.Hidden) == 0)
                            {
                                processDirectories.Add(new DirectoryInformation
                                {
                                    FullPath = fullPath,
                                    ModifiedTime = findData.LastWriteTime,
                                    CreationTime = findData.CreationTime
                                });

                                // If a subdirectory cannot be walked, its contents are left out
                                // but this level carries on.
                                if (FindNextFilePInvokeRecursive(fullPath, startDT, out var subFiles, out var subDirs,
                                    dicomHandler, dicomLogger, loadPixelData, makeFileList))
                                {
                                    if (makeFileList)
                                    {
                                        processFiles.AddRange(subFiles);
                                    }
                                    // Subdirectories are collected even when makeFileList is
                                    // false.
                                    processDirectories.AddRange(subDirs);
                                }
                            }
                        }
                        else
                        {
                            bool timeCompared = false;
                            DateTime creationTime = findData.CreationTime;
                            if (needDateComparison)
                            {
                                // When startDT is set, only files created before it are handled.
                                // Files created at or after it are skipped.
                                timeCompared = creationTime >= startDT;
                            }
                            if (!timeCompared)
                            {
                                if (dicomHandler != null)
                                {
                                    DICOMData data = new();
                                    // The handler is only called for files that FromFileFast reads
                                    // successfully. It runs whether or not a file list is being
                                    // built.
                                    if (data.FromFileFast(fullPath, loadPixelData, dicomLogger))
                                    {
                                        dicomHandler(data, fullPath);
                                    }
                                }
                                if (makeFileList)
                                {
                                    processFiles.Add(new FileInformation
                                    {
                                        FullPath = fullPath,
                                        ModifiedTime = findData.LastWriteTime,
                                        CreationTime = creationTime
                                    });
                                }
                            }
                        }
                    }
                } while (FindNextFile(findHandle, out findData));
            }
            catch (Exception)
            {
                // The search handle is closed on the failure path as well as on the normal one.
                if (findHandle != InvalidHandle)
                {
                    bool closed = FindClose(findHandle);
                }
                files = null;
                directories = null;
                return false;
            }
            if (findHandle != InvalidHandle)
            {
                bool t = FindClose(findHandle);
            }
            files = processFiles;
            directories = processDirectories;
            return true;
        }

        /// <summary>
        /// For each directory, call this function with it, 
        /// but the data extraction occurs in parallel.
        /// </summary>
        /// <param name="path">Path to search</param>
        /// <param name="startDT">date/time, if not MinValue, 
        /// then creation time of directories must be greater than this value</param>
        /// <param name="files">All files in directories recursively from given directory</param>
        /// <param name="directories">List of subdirectories at given path</param>
        /// <param name="dicomHandler">Handler to deal with dicom images</param>
        /// <param name="dicomLogger">gets messages from image processing</param>
        /// <param name="loadPixelData">Whether to load pixel data from dicom images</param>
        /// <param name="makeFileList">Whether to make a list of files, 
        /// turn off to just have a recursive function that calls the dicom loader on wanted files</param>
        /// <returns></returns>
        public static bool FindNextFilePInvokeRecursiveParalleled(string path, DateTime startDT,
            out List<FileInformation> files,
            out List<DirectoryInformation> directories,
            FileUtil.ImageAddedHandler? dicomHandler = null,
            ILogger? dicomLogger = null,
            bool loadPixelData = false,
            bool makeFileList = true)
        {
            List<FileInformation> processFiles = [];
            ConcurrentBag<DirectoryInformation> processDirectories = [];
            List<DirectoryInformation> localDirectories = [];
            ConcurrentBag<DirectoryInformation> subDirectories = [];
            IntPtr findHandle = InvalidHandle;
            bool needDateComparison = startDT != DateTime.MinValue;

            try
            {
                // A trailing backslash is ensured so the search pattern and each full path can be
                // built by plain concatenation.
                if (!path.EndsWith(@"\"))
                {
                    path = path + @"\";
                }
                findHandle = FindFirstFile(path + "*", out FindData findData);
                if (findHandle == InvalidHandle)
                {
                    files = null;
                    directories = null;
                    return false;
                }
                do
                {
                    if (findData.FileName != "." && findData.FileName != "..")
                    {
                        string fullPath = path + findData.FileName;
                        if ((findData.Attributes & FileAttributes.Directory) != 0)
                        {
                            if ((findData.Attributes & FileAttributes.Hidden) == 0)
                            {
                                localDirectories.Add(new DirectoryInformation
                                {
                                    FullPath = fullPath,
                                    ModifiedTime = findData.LastWriteTime,
                                    CreationTime = findData.CreationTime
                                });
                            }
                        }
                        else
                        {
                            bool timeCompared = false;
                            DateTime creationTime = findData.CreationTime;
                            if (needDateComparison)
                            {
                                // This uses the same date rule as the sequential walk: with
                                // startDT set, only files created before it are handled.
                                timeCompared = creationTime >= startDT;
                            }
                            if (!timeCompared)
                            {
                                if (dicomHandler != null)
                                {
                                    DICOMData data = new();
                                    if (data.FromFileFast(fullPath, loadPixelData, dicomLogger))
                                    {
                                        dicomHandler(data, fullPath);
                                    }
                                }
                                if (makeFileList)
                                {
                                    processFiles.Add(new FileInformation
                                    {
                                        FullPath = fullPath,
                                        ModifiedTime = findData.LastWriteTime,
                                        CreationTime = creationTime
                                    });
                                }
                            }
                        }
                    }
                }
                while (FindNextFile(findHandle, out findData));

                // Only the top level is scanned on this thread. Each visible subdirectory is then
                // walked by the sequential recursive version in parallel, so dicomHandler can run
                // on several threads at once and must tolerate concurrent calls. The order of the
                // returned files and directories varies between runs.
                localDirectories.AsParallel().ForAll(
                    ldi =>
                    {
                        if (FindNextFilePInvokeRecursive(ldi.FullPath, startDT, out var subFiles, out var subDirs,
                                    dicomHandler, dicomLogger, loadPixelData, makeFileList))
                        {
                            // Both result lists are replaced, not appended in place, so every
                            // replacement happens under this lock.
                            lock (subDirectories)
                            {
                                if (makeFileList)
                                {
                                    processFiles = [.. processFiles.Concat(subFiles)];
                                }

                                localDirectories = [.. localDirectories.Concat(subDirs)];
                            }

                            foreach (var s in subDirs)
                            {
                                subDirectories.Add(s);
                            }
                        }
                    }
                );
            }
            catch (Exception)
            {
                if (findHandle != InvalidHandle)
                {
                    bool closed = FindClose(findHandle);
                }
                files = null;
                directories = null;
                return false;
            }
            if (findHandle != InvalidHandle)
            {
                bool t = FindClose(findHandle);
            }
            files = processFiles;
            // This holds the top-level visible directories followed by every descendant found by
            // the parallel walks.
            directories = localDirectories;

            return true;
        }
        #endregion
    }
}
