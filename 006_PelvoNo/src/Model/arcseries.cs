
/*
 * Holds one series record as plain mutable state: every field has a matching get/set property, and
 * no member validates, converts or relates values. NumImages and SerSizeKB are stored numbers that
 * nothing here recomputes from image records. Nullable members default to null, other numbers to
 * zero and strings to null until assigned. Every flag and count can therefore disagree with the
 * underlying images unless callers keep them in step.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace PelvoNo.Model
{
    public class arcseries
    {
        private int _intSerID;
        private string _serInstID;
        /// <summary>
        /// Nullable parent number, so a series can exist with no study value; arcimage uses the
        /// same pattern for IntSerID.
        /// </summary>
        private int? _intStuID;
        private int _numImages;
        private int _serSizeKB;
        /// <summary>
        /// Series date and time are both nullable, while InsertDate and InsertTime below are not,
        /// so only the insert stamp always holds a number.
        /// </summary>
        private int? _serDate;
        private double? _serTime;
        private int _serNum;
        /// <summary>
        /// Modality, description and body part are free strings with no length or value checks, and
        /// null is allowed.
        /// </summary>
        private string _modality;
        private string _serDesc;
        private string _bodyPart;
        private int _insertDate;
        private double _insertTime;
        /// <summary>
        /// Five bool? flags follow, each three-state and set on its own without affecting the
        /// others.
        /// </summary>
        private bool? _exported;
        private bool? _thumbsCreated;
        private bool? _encrypted;
        private bool? _converted;
        private bool? _archived;
        /// <summary>
        /// Same sbyte? range as arcpatient.ExportFailCode, -128..127 or null, and set apart from
        /// the Exported flag.
        /// </summary>
        private sbyte? _exportFailCode;

        public int IntSerID
        {
            get { return _intSerID; }
            set { _intSerID = value; }
        }

        public string SerInstID
        {
            get { return _serInstID; }
            set { _serInstID = value; }
        }

        public int? IntStuID
        {
            get { return _intStuID; }
            set { _intStuID = value; }
        }

        public int NumImages
        {
            get { return _numImages; }
            set { _numImages = value; }
        }

        public int SerSizeKB
        {
            get { return _serSizeKB; }
            set { _serSizeKB = value; }
        }

        public int? SerDate
        {
            get { return _serDate; }
            set { _serDate = value; }
        }

        public double? SerTime
        {
            get { return _serTime; }
            set { _serTime = value; }
        }

        public int SerNum
        {
            get { return _serNum; }
            set { _serNum = value; }
        }

        public string Modality
        {
            get { return _modality; }
            set { _modality = value; }
        }

        public string SerDesc
        {
            get { return _serDesc; }
            set { _serDesc = value; }
        }

        public string BodyPart
        {
            get { return _bodyPart; }
            set { _bodyPart = value; }
        }

        public int InsertDate
        {
            get { return _insertDate; }
            set { _insertDate = value; }
        }

        public double InsertTime
        {
            get { return _insertTime; }
            set { _insertTime = value; }
        }

        public bool? Exported
        {
            get { return _exported; }
            set { _exported = value; }
        }

        public bool? ThumbsCreated
        {
            get { return _thumbsCreated; }
            set { _thumbsCreated = value; }
        }

        public bool? Encrypted
        {
            get { return _encrypted; }
            set { _encrypted = value; }
        }

        public bool? Converted
        {
            get { return _converted; }
            set { _converted = value; }
        }

        public bool? Archived
        {
            get { return _archived; }
            set { _archived = value; }
        }

        public sbyte? ExportFailCode
        {
            get { return _exportFailCode; }
            set { _exportFailCode = value; }
        }
    }
}
