/*
 * Holds a short summary of one patient and study as a value type, with one constructor that takes
 * all eight fields and a shorter one that fills the unset fields with defaults.
 */
using System;

namespace MomentumViewer
{


    /// <summary>
    /// Being a struct, default(PatientStudyShort) leaves every string null and the date at
    /// DateTime.MinValue, unlike the three-argument constructor.
    /// </summary>
    public struct PatientStudyShort
    {
        public string PatID;
        public string PatName;
        public DateTime PatBirthDate;
        public string PatSex;
        public string RefPhysician;
        public string PerfPhysician;
        public string AccessionNum;
        public string StuDesc;

        /// <summary>
        /// Sets only ID, name and referring physician; the remaining strings become empty rather
        /// than null.
        /// </summary>
        public PatientStudyShort(string inpPatID, string inpPatName, string inpRefPhysician)
        {
            this.PatID = inpPatID;
            this.PatName = inpPatName;
            this.PatBirthDate = DateTime.MinValue;
            this.PatSex = string.Empty;
            this.RefPhysician = inpRefPhysician;
            this.PerfPhysician = string.Empty;
            this.AccessionNum = string.Empty;
            this.StuDesc = string.Empty;

        }

        /// <summary>
        /// Copies every argument as given, with no checks, so null strings stay null.
        /// </summary>
        public PatientStudyShort(string inpPatID, string inpPatName, DateTime inpPatBirthDate, string inpPatSex, string inpRefPhysician, string inpPerfPhysician, string inpAccessionNum, string inpStuDesc)
        {
            this.PatID = inpPatID;
            this.PatName = inpPatName;
            this.PatBirthDate = inpPatBirthDate;
            this.PatSex = inpPatSex;
            this.RefPhysician = inpRefPhysician;
            this.PerfPhysician = inpPerfPhysician;
            this.AccessionNum = inpAccessionNum;
            this.StuDesc = inpStuDesc;
        }
    }
}
