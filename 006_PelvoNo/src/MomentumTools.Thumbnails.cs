/*
 * Turns an image into a thumbnail file, names thumbnails, reads the logical processor count
 * through WMI, copies directory trees, zips files with progress reporting, reads plain and
 * key=value text files, trims pipe-separated strings, and forwards HL7 name parsing to
 * SplitDatedFileName. Thumbnail and ZIP creation catch exceptions, store a title and message in
 * the Globals last-error fields, call RecordError and return false. During ZIP creation, the two
 * progress handlers step a shared progress bar that CreateZIPArchive has just reset and sized to
 * the input file count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Management;
using PelvoNo.Constants;
using Ionic.Zip;
using System.Linq;

namespace PelvoNo
{
	public partial class MomentumTools
	{
		
		/// <summary>
		/// Returns true only when the resized stream is non-empty and has been copied to the output
		/// file. If ResizeImage returns null, the result stays false and nothing is written or
		/// recorded.
		/// </summary>
		public bool CreateThumbnail(Image inputImage, string strOutputFile, int iThumbWidth, int iThumbHeight, int iCompressionLevel)
		{
			Size size;
			string strErrorLocation = "MomentumTools.cs:CreateThumbnail()";

			if(inputImage == null)
			{
				Globals.strLastErrorTitle = "Error";
				Globals.strLastErrorMessage = "Invalid incoming image";
				RecordError(strErrorLocation);
				return false;
			}

			bool returnValue = false;
			MemoryStream memStream = null;
			FileStream stream1 = null;

			try
			{
				// Fills size from the requested width and height, and ResizeImage uses that size.
				Utilities.CalculateNewScale(out size, iThumbWidth, iThumbHeight);

				memStream = Image_Utilities.ResizeImage(inputImage, size, iCompressionLevel);
				
				if (memStream != null)
					if( memStream.Length > 0 )
					{
						// FileMode.Create replaces any existing file at this path.
						stream1 = File_IO_Utilities.OpenFile(strOutputFile, FileMode.Create);
						Installation_Utilities.CopyStream(memStream, stream1);
						returnValue = true;
					}
					else
						returnValue = false;

				return returnValue;
			}
			catch(Exception e)
			{				
				returnValue = false;

				Globals.strLastErrorTitle = "Error";
				Globals.strLastErrorMessage = "Exception=" + e.Message;		

				RecordError(strErrorLocation);

				return returnValue;
			}
			finally
			{
				// Runs on every path, including the early returns and the catch, so both streams
				// are closed.
				if (stream1 != null)
				{
					stream1.Close();
					stream1.Dispose();
				}
					
				if (memStream != null)
				{
					memStream.Close();
					memStream.Dispose();
				}
			}
		}

		public string GetThumbFileName(string strImageFile)
		{
			// For example, "C:\img\scan.png" gives "scan_thumb.jpg". The directory is dropped, so
			// callers must add a folder themselves.
			return Path.GetFileNameWithoutExtension(strImageFile) + "_thumb.jpg";
		}


		public int GetLogicalProcessorCount()
		{
			int i = 0;

			// Only the first Win32_Processor row is read, so this is the count for one processor
			// object. If the query returns no rows, the result is 0.
			foreach (var item in new ManagementObjectSearcher("Select * from Win32_Processor").Get())
			{
				i = Convert.ToInt32(item["NumberOfLogicalProcessors"]);
				break;
			}

			return i;
		}

		/// <summary>
		/// Walks the tree with an explicit stack rather than recursion. excludedFileNames is
		/// matched against bare file names at every depth, and subdirectories themselves are never
		/// excluded.
		/// </summary>
		public static void CopyDirectory(string source, string target, List<string> excludedFileNames, bool bOverwrite = true)
		{
			var stack = new Stack<DirectoryCopyTask>();
			stack.Push(new DirectoryCopyTask(source, target));

			while (stack.Any())
			{
				var folders = stack.Pop();
				Directory.CreateDirectory(folders.Target);
				foreach (var file in Directory.GetFiles(folders.Source, "*.*"))
				{
					if (!excludedFileNames.Contains(Path.GetFileName(file)))
					{
						File.Copy(file, Path.Combine(folders.Target, Path.GetFileName(file)), bOverwrite);
					}
				}

				foreach (var folder in Directory.GetDirectories(folders.Source))
				{
					stack.Push(new DirectoryCopyTask(folder, Path.Combine(folders.Target, Path.GetFileName(folder))));
				}
			}
		}


		public bool CreateZIPArchive(string strOutputZIPFile, string[] strInputFiles)
		{
			bool bResult = false;
			string strErrorLocation = "MomentumTools.cs:CreateZIPArchive()";
			try
			{
				// Deleting any existing archive first means the save writes a fresh file.
				if( File.Exists(strOutputZIPFile))
					File.Delete(strOutputZIPFile);

				// The bar is sized to the file count here for the add pass, then reset and sized
				// again before Save. It therefore fills twice, once per pass.
				ResetProgressBar();
				SetProgressBarMax(strInputFiles.Count());
				using (ZipFile zip = new ZipFile())
				{ 
					zip.CompressionLevel = Ionic.Zlib.CompressionLevel.BestSpeed;
					zip.AddProgress += new EventHandler<AddProgressEventArgs>( OnAddProgress );
					zip.SaveProgress += new EventHandler<SaveProgressEventArgs>( OnSaveProgress );

					foreach(string strFile in strInputFiles)
					{
						// An empty directory path puts every entry at the archive root.
						ZipEntry e = zip.AddFile(strFile, string.Empty);
					}
	
					ResetProgressBar();
					SetProgressBarMax(strInputFiles.Count());
					zip.Save(strOutputZIPFile);
					bResult = true;
				}//end using

			}
			catch(Exception e)
			{
				bResult = false;

				Globals.strLastErrorTitle = strErrorLocation;
				Globals.strLastErrorMessage = "Exception=" + e.Message;					
				RecordError(strErrorLocation);
			}

			return bResult;
		}

		void OnAddProgress(object sender, ZipProgressEventArgs e)
		{
			// Events with a zero total are ignored. Otherwise the bar steps once, when the
			// transferred bytes reach the total for the current entry.
			if( e.TotalBytesToTransfer != 0 )
			{
				if( e.BytesTransferred >= e.TotalBytesToTransfer )  //i.e. we've written the last bytes for this file
					StepProgressBar();
			}
		}

		void OnSaveProgress(object sender, SaveProgressEventArgs e)
		{
			if( e.TotalBytesToTransfer != 0 )
			{
				if( e.BytesTransferred >= e.TotalBytesToTransfer )  //i.e. we've written the last bytes for this file
					StepProgressBar();
			}
		}


		/// <summary>
		/// Reads every line, including empty ones, into a new list.
		/// </summary>
		public static void ReadTextFile(string strFile, out List<string> outputList)
		{
			outputList = new List<string>();

			using(StreamReader sr = File_IO_Utilities.OpenText(strFile))
			{
				while( !sr.EndOfStream )
					outputList.Add(sr.ReadLine() );
			}//end using
		}

		public static void ReadDictionaryFile(string strFile, out Dictionary<string, string> outputDict)
		{
			outputDict = new Dictionary<string, string>();
			int iEqualPosition;
			string strLine;
			
			using(StreamReader sr = File_IO_Utilities.OpenText(strFile))
			{
				while( !sr.EndOfStream )
				{
					strLine = sr.ReadLine();

					// Splits at the first '=', so "a=b=c" gives key "a" and value "b=c". Lines
					// with no '=' or a leading '=' are skipped. A repeated key makes
					// Dictionary.Add throw.
					iEqualPosition = strLine.IndexOf('=');

					if( iEqualPosition > 0 )
						outputDict.Add(strLine.Substring(0, iEqualPosition), strLine.Substring(iEqualPosition + 1, strLine.Length - (iEqualPosition+1)));
				}
			}//end using
		}

		
		static int CountChar(string strInput, char charCounting)
		{
			int count = 0;

			string strTemp = strInput;

			for( int i = 0; i < strTemp.Length; i++ )
				if (strTemp[i] == charCounting)
					count += 1;

			return count;
		}

		/// <summary>
		/// Repeats until the string has at most iMaxSeparators pipes. Each pass first drops a
		/// trailing pipe, then, if the string has no trailing pipe and contains Symbols.strMax,
		/// replaces it with Symbols.strMaxOrMaximum. If there are still too many pipes, it cuts
		/// from the last pipe onward. For example, with a max of 4, "a|b|c|d|e|f" has 5 pipes and
		/// becomes "a|b|c|d|e".
		/// </summary>
		static string ShortenPath(string strInput, int iMaxSeparators = 4)
		{
			string strWorkingString = strInput;
			int iNumberOfSeparators;

			do
			{
				iNumberOfSeparators = CountChar(strWorkingString, Symbols.chPipe);

				if( iNumberOfSeparators > iMaxSeparators )
				{
					if( strWorkingString[ strWorkingString.Length - 1 ] == Symbols.chPipe )
					{
						strWorkingString = strWorkingString.Remove(strWorkingString.Length - 1);  //remove any trailing pipe
						iNumberOfSeparators = CountChar(strWorkingString, Symbols.chPipe);
					}
				}

				if( iNumberOfSeparators > iMaxSeparators )
				{
					if( strWorkingString[ strWorkingString.Length - 1 ] != Symbols.chPipe )
					{
						if( strWorkingString.Contains(Symbols.strMax) )
						{
							strWorkingString = strWorkingString.Replace(Symbols.strMax, Symbols.strMaxOrMaximum);
							iNumberOfSeparators = CountChar(strWorkingString, Symbols.chPipe);
						}
					}

					if( iNumberOfSeparators > iMaxSeparators )
						strWorkingString = strWorkingString.Remove(strWorkingString.LastIndexOf(Symbols.chPipe));
				}
			}
			while( iNumberOfSeparators > iMaxSeparators );

			return strWorkingString;
		}
		

		public static void ParseHL7PatientName(string strInputPatientName, bool bLastFirstFormat, out string strOutputLast, out string strOutputFirst, out string strOutputMiddle, out string strOutputSuffix)
		{
			string strOutputPrefix;

			// Patient names pass false as the final flag and discard the fifth output. Provider
			// names pass true and return that slot as strOutputId.
			SplitDatedFileName(strInputPatientName, bLastFirstFormat, out strOutputLast, out strOutputFirst, out strOutputMiddle, out strOutputSuffix, out strOutputPrefix, false);
		}

		public static void ParseHL7ProviderName(string strInputProviderName, out string strOutputLast, out string strOutputFirst, out string strOutputMiddle, out string strOutputSuffix, out string strOutputId)
		{
			SplitDatedFileName(strInputProviderName, false, out strOutputLast, out strOutputFirst, out strOutputMiddle, out strOutputSuffix, out strOutputId, true);
		}
	}//end class
}//end namespace
