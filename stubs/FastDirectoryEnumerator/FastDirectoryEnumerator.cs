// Stand-in for the FastDirectoryEnumerator of CodeProject (namespace CodeProject): the files under a
// folder with their path and last write time, read in one pass. Here System.IO's enumeration does
// the work. A single file built into the DICOM service, which calls it.
using System;
using System.Collections.Generic;
using System.IO;

namespace CodeProject
{
	/// <summary>
	/// A file found by the enumeration.
	/// </summary>
	public class FileData
	{
		internal FileData(FileInfo info)
		{
			Path = info.FullName;
			LastWriteTime = info.LastWriteTime;
		}

		public string Path { get; }
		public DateTime LastWriteTime { get; }
	}

	public static class FastDirectoryEnumerator
	{
		public static IEnumerable<FileData> EnumerateFiles(string path, string searchPattern, SearchOption searchOption)
		{
			foreach (FileInfo info in new DirectoryInfo(path).EnumerateFiles(searchPattern, searchOption))
				yield return new FileData(info);
		}
	}
}
