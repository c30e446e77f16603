/*
 * Carries one study's row as a mutable object: identifiers, patient link, counts and size, study
 * and insert date and time, descriptive text, and export and upload status. Every property reads
 * or writes its private field directly, with no check or conversion, so a reader gets exactly what
 * was set. The empty constructor leaves every field at its default: 0 for the numbers, and null
 * for the strings and for each nullable flag.
 */
using System;

namespace PelvoNo.Model
{
    /// <summary>
    /// Nothing here keeps fields in step with each other, for instance NumImages with NumSeries, or
    /// StuSizeKB with any file on disk.
    /// </summary>
    public class study
    {
        // Fields
        private int intStuID;
        /// <summary>
        /// The study has three identifiers side by side, the int intStuID and the strings stuInstID
        /// and stuID, each set on its own.
        /// </summary>
        private string stuInstID;
        /// <summary>
        /// The patient likewise has an int intPatID and a string patID, set independently.
        /// </summary>
        private int intPatID;
        private string patID;
        private int numSeries;
        private int numImages;
        /// <summary>
        /// An int of kilobytes holds at most 2,147,483,647 KB, about 2 TiB, and it accepts negative
        /// values too.
        /// </summary>
        private int stuSizeKB;
        private string stuID;
        /// <summary>
        /// The date is held as an int and the time as a double, not as DateTime. Any conversion has
        /// to follow the encoding used by whatever writes these values.
        /// </summary>
        private int stuDate;
        /// <summary>
        /// 0.0 is both the default and a storable value, so an unset time cannot be told from one
        /// stored as 0.
        /// </summary>
        private double stuTime;
        private string accessionNum;
        private string modality;
        private string refPhysician;
        private string stuDesc;
        private string deptName;
        /// <summary>
        /// Uses the same int-date and double-time pair as StuDate and StuTime, unlike
        /// sftpuploadlog, which uses a DateTime.
        /// </summary>
        private int insertDate;
        private double insertTime;
        /// <summary>
        /// Each nullable flag has three states, and null is different from false. Filters such as
        /// "not yet exported" must decide whether null rows count.
        /// </summary>
        private bool? exported;
        /// <summary>
        /// Nullable signed byte, so any fail code must fit in the range -128 to 127, and null means
        /// no code was recorded.
        /// </summary>
        private sbyte? exportFailCode;
        /// <summary>
        /// sftpUploaded, converted and obmelorMDPUploaded share the three-state rule of exported.
        /// </summary>
        private bool? sftpUploaded;
        /// <summary>
        /// Both paths are plain strings, null until set; nothing here checks that a file exists
        /// there.
        /// </summary>
        private string exportFilePath;
        private string reportExportFilePath;
        private string perfPhysician;
        private bool? converted;
        private bool? obmelorMDPUploaded;

        // Methods
        public study()
        {
        }

        // Properties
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

        /// <summary>
        /// NumSeries and NumImages are stored as given, not counted from any series or image list.
        /// </summary>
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
        /// Turning this into bytes needs a long first: 3,000,000 KB times 1024 is 3,072,000,000,
        /// past int's maximum.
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

        /// <summary>
        /// == on two doubles is exact, so times computed by different arithmetic may differ in the
        /// last bits.
        /// </summary>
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
        /// In C#, Exported == false is false when the value is null, so such a test skips null
        /// rows; use != true to take them in.
        /// </summary>
        public bool? Exported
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
        /// An int code needs a cast to sbyte first. An int variable holding 200, cast in an
        /// unchecked context, becomes -56, so codes above 127 come back negative.
        /// </summary>
        public sbyte? ExportFailCode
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

        public bool? SFTPUploaded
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

        public bool? Converted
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

        /// <summary>
        /// Like the other flags, assigning null clears a recorded true or false, since the setter
        /// stores whatever it gets.
        /// </summary>
        public bool? ObmelorMDPUploaded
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
