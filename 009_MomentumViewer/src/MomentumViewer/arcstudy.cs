/*
 * Property-only record for one study with no logic: integer and string identifiers, series and
 * image counts, dates held as int and times as double, plus nullable flags and a fail code.
 */
using System;

namespace MomentumViewer
{
    public class arcstudy
    {
        public int IntStuID { get; set; }
        public string StuInstID { get; set; }
        public int IntPatID { get; set; }
        public string PatID { get; set; }
        public int NumSeries { get; set; }
        public int NumImages { get; set; }
        public int StuSizeKB { get; set; }
        public string StuID { get; set; }
        public int StuDate { get; set; }
        public double StuTime { get; set; }
        public string AccessionNum { get; set; }
        public string Modality { get; set; }
        public string RefPhysician { get; set; }
        public string PerfPhysician { get; set; }
        public string StuDesc { get; set; }
        public string DeptName { get; set; }
        public int InsertDate { get; set; }
        public double InsertTime { get; set; }
        /// <summary>
        /// Each Nullable&lt;bool&gt; here has three states: true, false, or null when no value has
        /// been set.
        /// </summary>
        public Nullable<bool> Exported { get; set; }
        /// <summary>
        /// Holds a code from -128 to 127, or null when none is set.
        /// </summary>
        public Nullable<sbyte> ExportFailCode { get; set; }
        public Nullable<bool> SFTPUploaded { get; set; }
        public string ExportFilePath { get; set; }
        public string ReportExportFilePath { get; set; }
        public Nullable<bool> Converted { get; set; }
        public Nullable<bool> ObmelorMDPUploaded { get; set; }
    }
}
