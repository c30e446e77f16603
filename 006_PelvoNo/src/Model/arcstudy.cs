/*
 * Holds one study record as a mutable set of fields, where each public property reads and writes
 * one private field with no checks, conversion or side effects. Whatever a caller assigns comes
 * back unchanged. No method here loads, saves or links records, so any rule on these values, such
 * as a count staying non-negative, must be kept by the code that fills the object.
 */
namespace PelvoNo.Model
{
    /// <summary>
    /// Has only the implicit parameterless constructor, so a new instance starts with every int and
    /// double at 0, every string null and every nullable flag null. Code that reads a fresh object
    /// sees these defaults, not empty strings.
    /// </summary>
    public class arcstudy
    {
        /// <summary>
        /// This integer key is kept apart from the string StuInstID, and nothing here keeps the two
        /// in step.
        /// </summary>
        private int intStuID;
        private string stuInstID;
        /// <summary>
        /// IntPatID and PatID are separate fields, so setting one never updates the other.
        /// </summary>
        private int intPatID;
        private string patID;
        /// <summary>
        /// NumSeries, NumImages and StuSizeKB are plain ints, and nothing checks that they agree
        /// with one another or stay non-negative, so any int value, including a negative one, is
        /// stored.
        /// </summary>
        private int numSeries;
        private int numImages;
        private int stuSizeKB;
        private string stuID;
        /// <summary>
        /// Date and time are held as an int and a double in two fields rather than one DateTime,
        /// and this class does no combining, parsing or range check on them.
        /// </summary>
        private int stuDate;
        private double stuTime;
        private string accessionNum;
        private string modality;
        private string refPhysician;
        private string stuDesc;
        private string deptName;
        /// <summary>
        /// InsertDate and InsertTime follow the same split as StuDate and StuTime and are likewise
        /// unchecked.
        /// </summary>
        private int insertDate;
        private double insertTime;

        /// <summary>
        /// The nullable flags below have three states: null when never assigned, then true or
        /// false. A reader that treats null as false loses the difference between not set and set
        /// to false.
        /// </summary>
        private System.Nullable<bool> exported;
        /// <summary>
        /// A nullable sbyte holds null or a value from -128 to 127, and nothing here ties it to
        /// Exported.
        /// </summary>
        private System.Nullable<sbyte> exportFailCode;
        private System.Nullable<bool> sftpUploaded;
        /// <summary>
        /// Both paths are stored as given, with no existence, format or null check.
        /// </summary>
        private string exportFilePath;
        private string reportExportFilePath;
        private string perfPhysician;
        private System.Nullable<bool> converted;
        private System.Nullable<bool> obmelorMDPUploaded;

        public int IntStuID
        {
            get
            {
                return this.intStuID;
            }
            set
            {
                this.intStuID = value;
            }
        }

        public string StuInstID
        {
            get
            {
                return this.stuInstID;
            }
            set
            {
                this.stuInstID = value;
            }
        }

        public int IntPatID
        {
            get
            {
                return this.intPatID;
            }
            set
            {
                this.intPatID = value;
            }
        }

        public string PatID
        {
            get
            {
                return this.patID;
            }
            set
            {
                this.patID = value;
            }
        }

        public int NumSeries
        {
            get
            {
                return this.numSeries;
            }
            set
            {
                this.numSeries = value;
            }
        }

        public int NumImages
        {
            get
            {
                return this.numImages;
            }
            set
            {
                this.numImages = value;
            }
        }

        /// <summary>
        /// The int range ends at 2,147,483,647, so a caller summing sizes into this field in
        /// unchecked code would wrap to a negative value.
        /// </summary>
        public int StuSizeKB
        {
            get
            {
                return this.stuSizeKB;
            }
            set
            {
                this.stuSizeKB = value;
            }
        }

        public string StuID
        {
            get
            {
                return this.stuID;
            }
            set
            {
                this.stuID = value;
            }
        }

        public int StuDate
        {
            get
            {
                return this.stuDate;
            }
            set
            {
                this.stuDate = value;
            }
        }

        public double StuTime
        {
            get
            {
                return this.stuTime;
            }
            set
            {
                this.stuTime = value;
            }
        }

        public string AccessionNum
        {
            get
            {
                return this.accessionNum;
            }
            set
            {
                this.accessionNum = value;
            }
        }

        public string Modality
        {
            get
            {
                return this.modality;
            }
            set
            {
                this.modality = value;
            }
        }

        public string RefPhysician
        {
            get
            {
                return this.refPhysician;
            }
            set
            {
                this.refPhysician = value;
            }
        }

        public string StuDesc
        {
            get
            {
                return this.stuDesc;
            }
            set
            {
                this.stuDesc = value;
            }
        }

        public string DeptName
        {
            get
            {
                return this.deptName;
            }
            set
            {
                this.deptName = value;
            }
        }

        public int InsertDate
        {
            get
            {
                return this.insertDate;
            }
            set
            {
                this.insertDate = value;
            }
        }

        public double InsertTime
        {
            get
            {
                return this.insertTime;
            }
            set
            {
                this.insertTime = value;
            }
        }

        /// <summary>
        /// The getter returns the nullable as is. Reading .Value on an unset flag throws
        /// InvalidOperationException, so callers should test HasValue or use GetValueOrDefault.
        /// </summary>
        public System.Nullable<bool> Exported
        {
            get
            {
                return this.exported;
            }
            set
            {
                this.exported = value;
            }
        }

        /// <summary>
        /// Values from a wider integer must be cast to sbyte before reaching this setter. Outside
        /// -128..127 that cast wraps in unchecked code, for example 200 becomes -56, and throws in
        /// a checked context.
        /// </summary>
        public System.Nullable<sbyte> ExportFailCode
        {
            get
            {
                return this.exportFailCode;
            }
            set
            {
                this.exportFailCode = value;
            }
        }

        public System.Nullable<bool> SFTPUploaded
        {
            get
            {
                return this.sftpUploaded;
            }
            set
            {
                this.sftpUploaded = value;
            }
        }

        public string ExportFilePath
        {
            get
            {
                return this.exportFilePath;
            }
            set
            {
                this.exportFilePath = value;
            }
        }

        public string ReportExportFilePath
        {
            get
            {
                return this.reportExportFilePath;
            }
            set
            {
                this.reportExportFilePath = value;
            }
        }

        public string PerfPhysician
        {
            get
            {
                return this.perfPhysician;
            }
            set
            {
                this.perfPhysician = value;
            }
        }

        public System.Nullable<bool> Converted
        {
            get
            {
                return this.converted;
            }
            set
            {
                this.converted = value;
            }
        }

        public System.Nullable<bool> ObmelorMDPUploaded
        {
            get
            {
                return this.obmelorMDPUploaded;
            }
            set
            {
                this.obmelorMDPUploaded = value;
            }
        }
    }
}
