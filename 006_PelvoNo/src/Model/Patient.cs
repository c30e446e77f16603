/*
 * Holds one patient record as a mutable object. Each public property reads and writes one private
 * field directly, with no validation, conversion or change notification, so later reads return
 * exactly what a caller assigned. The counts and the size are stored values, not derived from any
 * other object, and nothing here keeps them consistent with each other. Several flags and the
 * failure code are nullable, so an unset value (null) stays distinct from false or zero.
 */
using System;

namespace PelvoNo.Model
{
    public class patient
    {
        /// <summary>
        /// Backs IntPatID although the names differ; as an int it reads 0 until assigned.
        /// </summary>
        private int IntPatiend1;
        private string PatID1;
        private string PatName1;
        /// <summary>
        /// Nullable, so an absent value is kept apart from every integer; no range or format check
        /// is made on what is set.
        /// </summary>
        private Nullable<int> PatBirthDate1;
        private string PatSex1;
        /// <summary>
        /// NumStudies, NumSeries and NumImages are plain stored counts starting at 0; nothing
        /// recounts them or checks that they agree.
        /// </summary>
        private int NumStudies1;
        private int NumSeries1;
        private int NumImages1;
        /// <summary>
        /// Size is a double here, so fractional kilobytes are kept.
        /// </summary>
        private double PatSizeKB1;
        /// <summary>
        /// InsertDate and InsertTime are separate non-nullable fields, so a record never given them
        /// reads 0 for both rather than null.
        /// </summary>
        private int InsertDate1;
        private double InsertTime1;
        private string EmailAddr1;
        /// <summary>
        /// Not nullable, so it reads DateTime.MinValue until assigned; no setter in this class
        /// updates it when other properties change.
        /// </summary>
        private DateTime LastModified1;
        /// <summary>
        /// Three-state: null, false and true are all distinct, so a test such as Exported == false
        /// does not match null.
        /// </summary>
        private Nullable<bool> Exported1;
        /// <summary>
        /// Holds -128 to 127 or null; null and 0 are different values.
        /// </summary>
        private Nullable<sbyte> ExportFailCode1;
        private Nullable<bool> SFTPUploaded1;
        /// <summary>
        /// Stored as given, with no format check.
        /// </summary>
        private string PhoneNum1;
        private Nullable<bool> ObmelorMDPUploaded1;

        public int IntPatID
        {
            get
            {
                return this.IntPatiend1;
            }
            set
            {
                this.IntPatiend1 = value;
            }
        }

        public string PatID
        {
            get
            {
                return this.PatID1;
            }
            set
            {
                this.PatID1 = value;
            }
        }

        public string PatName
        {
            get
            {
                return this.PatName1;
            }
            set
            {
                this.PatName1 = value;
            }
        }

        public Nullable<int> PatBirthDate
        {
            get
            {
                return this.PatBirthDate1;
            }
            set
            {
                this.PatBirthDate1 = value;
            }
        }

        public string PatSex
        {
            get
            {
                return this.PatSex1;
            }
            set
            {
                this.PatSex1 = value;
            }
        }

        public int NumStudies
        {
            get
            {
                return this.NumStudies1;
            }
            set
            {
                this.NumStudies1 = value;
            }
        }

        public int NumSeries
        {
            get
            {
                return this.NumSeries1;
            }
            set
            {
                this.NumSeries1 = value;
            }
        }

        public int NumImages
        {
            get
            {
                return this.NumImages1;
            }
            set
            {
                this.NumImages1 = value;
            }
        }

        public double PatSizeKB
        {
            get
            {
                return this.PatSizeKB1;
            }
            set
            {
                this.PatSizeKB1 = value;
            }
        }

        public int InsertDate
        {
            get
            {
                return this.InsertDate1;
            }
            set
            {
                this.InsertDate1 = value;
            }
        }

        public double InsertTime
        {
            get
            {
                return this.InsertTime1;
            }
            set
            {
                this.InsertTime1 = value;
            }
        }

        public string EmailAddr
        {
            get
            {
                return this.EmailAddr1;
            }
            set
            {
                this.EmailAddr1 = value;
            }
        }

        public DateTime LastModified
        {
            get
            {
                return this.LastModified1;
            }
            set
            {
                this.LastModified1 = value;
            }
        }

        public Nullable<bool> Exported
        {
            get
            {
                return this.Exported1;
            }
            set
            {
                this.Exported1 = value;
            }
        }

        public Nullable<sbyte> ExportFailCode
        {
            get
            {
                return this.ExportFailCode1;
            }
            set
            {
                this.ExportFailCode1 = value;
            }
        }

        public Nullable<bool> SFTPUploaded
        {
            get
            {
                return this.SFTPUploaded1;
            }
            set
            {
                this.SFTPUploaded1 = value;
            }
        }

        public string PhoneNum
        {
            get
            {
                return this.PhoneNum1;
            }
            set
            {
                this.PhoneNum1 = value;
            }
        }

        public Nullable<bool> ObmelorMDPUploaded
        {
            get
            {
                return this.ObmelorMDPUploaded1;
            }
            set
            {
                this.ObmelorMDPUploaded1 = value;
            }
        }
    }
}
