/*
 * Collects the files next to the live log whose names start with its file name, and passes them to
 * SaveEventLog in two sorted batches. The work needs an open database connection and runs under
 * the dbHelper lock. Files below MinDICOMBufferFileSize are skipped, and each batch has its own
 * cap. Any exception is logged and makes the result false.
 */
using PelvoNo.Logging;
using Support;
using System;
using System.Collections.Generic;
using System.IO;

namespace PelvoNo.Database
{
	public partial class DBUtils
	{
		public bool InitDICOMLogBuffer(string strLiveLogFilePath, out bool bNeededInit)
		{
			bool flag = true;
			// bNeededInit stays true unless LogBufferTablesExist succeeds and reports its first
			// flag set.
			bNeededInit = true;

			if (!dbHelper.IsConnected)
			{
				return false;
			}
			try
			{
				lock (dbHelper)
				{
					bool flag4 = false;
					bool flag5 = false;
					bool flag6 = false;
					if (!LogBufferTablesExist(out flag4, out flag5, out flag6))
					{
						return false;
					}
					if (flag4)
					{
						bNeededInit = false;
						// The stored liveLogFile field is used first; the argument is used only
						// when that field is null or empty.
						string path = (string.IsNullOrEmpty(liveLogFile) ? strLiveLogFilePath : liveLogFile);
						List<string> list = new List<string>();
						List<string> list2 = new List<string>();
						if (!string.IsNullOrEmpty(path))
						{
							using (IEnumerator<string> enumerator = Directory.EnumerateFiles(Path.GetDirectoryName(path), Path.GetFileName(path) + "*").GetEnumerator())
							{
								while (enumerator.MoveNext())
								{
									string current = enumerator.Current;
									if (!string.IsNullOrEmpty(current) && !current.Equals(path) && new FileInfo(current).Length >= MinDICOMBufferFileSize)
									{
										if (list.Count < MaxDICOMBuffersToKeep)
										{
											list.Add(current);
										}
										bool flag7 = flag5 && flag6;
										string extension = Path.GetExtension(current);
										bool flag8;
										// Extension decides the second batch: .mbuf always
										// qualifies, .gz needs flag6, .zip needs flag5, and any
										// other extension needs both.
										switch (extension)
										{
										default:
											flag8 = flag7;
											break;
										case ".mbuf":
											flag8 = true;
											break;
										case ".gz":
											flag8 = flag6;
											break;
										case ".zip":
											flag8 = flag5;
											break;
										}
										if (flag8 && list2.Count < MaxMySQLBuffersToKeep)
										{
											list2.Add(current);
										}
									}
									// The scan ends early only once the first list holds 100
									// entries and the second is full.
									if (list.Count >= 100)
									{
										if (list2.Count >= MaxMySQLBuffersToKeep)
										{
											break;
										}
									}
								}
							}
						}
						if (list.Count > 0)
						{
							list.Sort();
							SaveEventLog(list, false);
							// The second batch is saved only when the first batch is not empty.
							if (list2.Count > 0)
							{
								list2.Sort();
								SaveEventLog(list2, true);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				flag = false;
				string text = ex.Message;
				if (ex.InnerException != null)
				{
					text = text + StringResources.ReadString(821) + ex.InnerException.Message;
				}
				string message = string.Concat(StringResources.ReadString(51503), text);
				Log.Error(LogLevel.Error, message, message, ex);
			}
			return flag;
		}
	}
}
