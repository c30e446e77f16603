/*
 * Derives companion media paths (thumbnail JPEG, WebM and MP4 cine clips) from a DICOM file path
 * by plain string substitution, extracts a file extension, and reads a DICOM file to ask it for
 * its storage path. The three path builders share one rule set and differ only in the suffix they
 * append. ProcessDICOMSeries gives callers a blocking entry point onto the async series
 * processing.
 */
using System;
using System.Threading.Tasks;
using DICOMSharp.Data;


namespace PelvoNo
{
    public partial class MomentumTools
    {
        public static string GetThumbImagePathForDICOMFile(string inp_DicomFile)
        {
            string l_strFile = inp_DicomFile;

            string l_strAns = "";
            // ".dcm.gz" must be tested before ".dcm", since ".dcm" also matches it and would leave
            // a trailing ".gz": "scan.dcm.gz" becomes "scan_thm.jpg", not "scan_thm.jpg.gz".
            if (l_strFile.Contains(".dcm.gz"))
                l_strAns = l_strFile.Replace(".dcm.gz", "_thm.jpg");
            else if (l_strFile.Contains(".dcm"))
                l_strAns = l_strFile.Replace(".dcm", "_thm.jpg");
            else if (l_strFile.LastIndexOf('_') > 0)
            {
                // With no DICOM extension, everything after the last underscore is dropped:
                // "img_1_7" gives "img_1_thm.jpg". An underscore only at index 0 fails the > 0
                // test and falls through to plain appending.
                l_strAns = l_strFile.Substring(0, l_strFile.LastIndexOf("_")) + "_thm.jpg";
            }
            else
            {
                l_strAns = l_strFile + "_thm.jpg";
            }

            return l_strAns;
        }

        public static string GetWebmPathForDICOMFile(string inp_DicomFile)
        {
            string l_strFile = inp_DicomFile;

            string l_strAns = "";
            // Same rules as the thumbnail path, with "_cine.webm" as the suffix.
            if (l_strFile.Contains(".dcm.gz"))
                l_strAns = l_strFile.Replace(".dcm.gz", "_cine.webm");
            else if (l_strFile.Contains(".dcm"))
                l_strAns = l_strFile.Replace(".dcm", "_cine.webm");
            else if (l_strFile.LastIndexOf('_') > 0)
            {
                l_strAns = l_strFile.Substring(0, l_strFile.LastIndexOf("_")) + "_cine.webm";
            }
            else
            {
                l_strAns = l_strFile + "_cine.webm";
            }

            return l_strAns;
        }

        public static string GetMp4PathForDICOMFile(string inp_DicomFile)
        {
            string l_strFile = inp_DicomFile;

            string l_strAns = "";
            // Same rules again, with "_cine.mp4" as the suffix.
            if (l_strFile.Contains(".dcm.gz"))
                l_strAns = l_strFile.Replace(".dcm.gz", "_cine.mp4");
            else if (l_strFile.Contains(".dcm"))
                l_strAns = l_strFile.Replace(".dcm", "_cine.mp4");
            else if (l_strFile.LastIndexOf('_') > 0)
            {
                l_strAns = l_strFile.Substring(0, l_strFile.LastIndexOf("_")) + "_cine.mp4";
            }
            else
            {
                l_strAns = l_strFile + "_cine.mp4";
            }

            return l_strAns;
        }

        public static string GetFileExt(string strFileName)
        {
            string strRet;
            // Adding 1 turns a missing dot (-1) into 0, so the test below separates "no extension"
            // from a real one. For "a.b.png" the index is 4 and the result is "png". A trailing
            // dot gives an empty string.
            int iIndex = strFileName.LastIndexOf(".") + 1;
            if (iIndex > 0)
            {
                strRet = strFileName.Substring(iIndex, strFileName.Length - iIndex);
            }
            else
            {
                strRet = string.Empty;
            }
            return (strRet);
        }

        public string GetStoragePathForDicomFile(string inp_DicomFile)
        {
            string strRet = string.Empty;
            DICOMData dData = new DICOMData();
            // If parsing fails, the empty string set above is returned.
            if (dData.ParseFile(inp_DicomFile, true, m_DICOMSharpLogger))
            {
                strRet = dData.GetStoragePath(m_DICOMSharpLogger);
            }

            return (strRet);
        }

        public ProcessDICOMSeriesRet ProcessDICOMSeries(string strSerID, ImageProcessMode iMode, string strOutputFile, System.Drawing.Imaging.ImageFormat outputFormat, bool bViewingArchive = false, bool bAutomaticExport = false, int iMaxFileSize = 0)
        {
            var task = ProcessDICOMSeriesAsync(strSerID, iMode, strOutputFile, outputFormat, bViewingArchive, bAutomaticExport, iMaxFileSize);

            // Blocks the calling thread until the async work ends. A failure surfaces wrapped in
            // an AggregateException.
            task.Wait(); // Wait for the async method to complete
            return task.Result; // Get the result from the Task<ProcessDICOMSeriesRet>;
        }
    }
}
