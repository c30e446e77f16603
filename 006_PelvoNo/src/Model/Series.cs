/*
 * Holds one series record as a mutable object whose properties each read and write one private
 * field, with no checks and no derived values. Most numeric fields are plain ints that default to
 * 0, while the date, time and link fields are nullable, so those can be left empty while the rest
 * of the record is filled. The five processing flags and the failure code are also nullable and
 * are set independently of one another; nothing here orders them or makes one flag imply another.
 */
using System;

namespace PelvoNo.Model
{
    public class series
    {
        private int IntSerID1;
        private string SerInstID1;
        /// <summary>
        /// Backs IntStuID although the names differ; nullable, so a series may hold no value there.
        /// </summary>
        private Nullable<int> IntSeudID1;
        private int NumImages1;
        /// <summary>
        /// An int, unlike the double used for patient size, so only whole kilobytes are stored.
        /// </summary>
        private int SerSizeKB1;
        /// <summary>
        /// SerDate and SerTime are nullable independently, so either may be set without the other;
        /// InsertDate and InsertTime below are not nullable and default to 0 instead.
        /// </summary>
        private Nullable<int> SerDate1;
        private Nullable<double> SerTime1;
        /// <summary>
        /// Not nullable, so an unassigned series number reads 0 and cannot be told apart from an
        /// explicit 0.
        /// </summary>
        private int SerNum1;
        /// <summary>
        /// Modality, SerDesc and BodyPart are free strings, null until set.
        /// </summary>
        private string Modality1;
        private string SerDesc1;
        private string BodyPart1;
        private int InsertDate1;
        private double InsertTime1;
        /// <summary>
        /// Testing these flags needs GetValueOrDefault() or an explicit null check, because a
        /// nullable bool that is null compares unequal to both true and false.
        /// </summary>
        private Nullable<bool> Exported1;
        private Nullable<bool> ThumbsCreated1;
        private Nullable<bool> Encrypted1;
        private Nullable<bool> Converted1;
        private Nullable<bool> Archived1;
        /// <summary>
        /// Holds -128 to 127 or null; as in the patient record, null and 0 differ.
        /// </summary>
        private Nullable<sbyte> ExportFailCode1;

        public int IntSerID
        {
            get
            {
                return this.IntSerID1;
            }
            set
            {
                this.IntSerID1 = value;
            }
        }

        public string SerInstID
        {
            get
            {
                return this.SerInstID1;
            }
            set
            {
                this.SerInstID1 = value;
            }
        }

        public Nullable<int> IntStuID
        {
            get
            {
                return this.IntSeudID1;
            }
            set
            {
                this.IntSeudID1 = value;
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

        public int SerSizeKB
        {
            get
            {
                return this.SerSizeKB1;
            }
            set
            {
                this.SerSizeKB1 = value;
            }
        }

        public Nullable<int> SerDate
        {
            get
            {
                return this.SerDate1;
            }
            set
            {
                this.SerDate1 = value;
            }
        }

        public Nullable<double> SerTime
        {
            get
            {
                return this.SerTime1;
            }
            set
            {
                this.SerTime1 = value;
            }
        }

        public int SerNum
        {
            get
            {
                return this.SerNum1;
            }
            set
            {
                this.SerNum1 = value;
            }
        }

        public string Modality
        {
            get
            {
                return this.Modality1;
            }
            set
            {
                this.Modality1 = value;
            }
        }

        public string SerDesc
        {
            get
            {
                return this.SerDesc1;
            }
            set
            {
                this.SerDesc1 = value;
            }
        }

        public string BodyPart
        {
            get
            {
                return this.BodyPart1;
            }
            set
            {
                this.BodyPart1 = value;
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

        public Nullable<bool> ThumbsCreated
        {
            get
            {
                return this.ThumbsCreated1;
            }
            set
            {
                this.ThumbsCreated1 = value;
            }
        }

        public Nullable<bool> Encrypted
        {
            get
            {
                return this.Encrypted1;
            }
            set
            {
                this.Encrypted1 = value;
            }
        }

        public Nullable<bool> Converted
        {
            get
            {
                return this.Converted1;
            }
            set
            {
                this.Converted1 = value;
            }
        }

        public Nullable<bool> Archived
        {
            get
            {
                return this.Archived1;
            }
            set
            {
                this.Archived1 = value;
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
    }
}
