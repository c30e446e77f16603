/*
 * Bundles the result of processing a DICOM series: a success flag, a message string, a study path,
 * a list of file paths and any caught exception. Constructors take RetStr and StudyPath from the
 * caller or start them empty, and always start Ex null; equality looks only at Success, RetStr and
 * StudyPath.
 */
using System.Collections.Generic;

namespace PelvoNo
{
    public struct ProcessDICOMSeriesRet
    {
        public bool Success;
        public string RetStr;
        public string StudyPath;
        public List<string> FileList;
        public System.Exception Ex;

        public ProcessDICOMSeriesRet( bool inpSuccess )
        {
            Success = inpSuccess;
            RetStr = string.Empty;
            StudyPath = string.Empty;
            // Each of the first two constructors allocates a fresh empty list, so FileList is
            // non-null after them.
            FileList = new List<string>();
            Ex = null;
        }
        
        public ProcessDICOMSeriesRet( bool inpSuccess, string inpRetStr, string inpStudyPath )
        {
            Success = inpSuccess;
            RetStr = inpRetStr;
            StudyPath = inpStudyPath;
            FileList = new List<string>();
            Ex = null;
        }

        public ProcessDICOMSeriesRet( bool inpSuccess, string inpRetStr, string inpStudyPath, List<string> inpFileList )
        {
            Success = inpSuccess;
            RetStr = inpRetStr;
            StudyPath = inpStudyPath;
            // The caller's list is stored by reference, so later changes to it show up in this
            // result.
            FileList = inpFileList;
            Ex = null;
        }

        /// <summary>
        /// Because FileList is a reference, Clear on a copy of this struct empties the list every
        /// copy shares, while the other fields reset only in that copy.
        /// </summary>
        public void Clear()
        {
            Success = false;
            RetStr = string.Empty;
            StudyPath = string.Empty;
            FileList.Clear();
            Ex = null;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var a = (ProcessDICOMSeriesRet)obj;

            if (Success != a.Success)
                return false;

            if (RetStr != a.RetStr)
                return false;

            return StudyPath == a.StudyPath;
        }

        public override int GetHashCode()
        {
            return (Success, RetStr, StudyPath).GetHashCode();
        }

        public static bool operator ==(ProcessDICOMSeriesRet left, ProcessDICOMSeriesRet right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ProcessDICOMSeriesRet left, ProcessDICOMSeriesRet right)
        {
            return !(left == right);
        }
    }
}
