/*
 * Holds one patient record as plain mutable state behind get/set properties with no checks or side
 * effects. The counts of studies, series and images and the total size are stored values, not
 * computed from other records. Whoever changes those records must update these numbers here.
 * Unlike most members, LastModified is a non-nullable DateTime, so an instance that was never
 * assigned one reads DateTime.MinValue.
 */
using System;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace PelvoNo.Model
{
    public class arcpatient
    {
        private int _intPatID;
        private string _patID;
        private string _patName;
        /// <summary>
        /// Birth date is an int? rather than a DateTime, so null is the only way shown to mark it
        /// unknown, and no format is enforced on the number.
        /// </summary>
        private int? _patBirthDate;
        private string _patSex;
        private int _numStudies;
        private int _numSeries;
        private int _numImages;
        /// <summary>
        /// A double, while the counts above are ints and series size in arcseries is an int; any
        /// summing into it is done by callers.
        /// </summary>
        private double _patSizeKB;
        private int _insertDate;
        private double _insertTime;
        private string _emailAddr;
        private DateTime _lastModified;
        private bool? _exported;
        /// <summary>
        /// sbyte? limits a code to -128..127 or null; the meaning of each code is not defined in
        /// this class, and it is set independently of Exported.
        /// </summary>
        private sbyte? _exportFailCode;
        /// <summary>
        /// Each upload flag is its own bool?, so a patient can be marked as uploaded to one target
        /// and not to another.
        /// </summary>
        private bool? _sftpUploaded;
        private string _phoneNum;
        private bool? _obmelorMDPUploaded;

        public int IntPatID
        {
            get { return _intPatID; }
            set { _intPatID = value; }
        }

        public string PatID
        {
            get { return _patID; }
            set { _patID = value; }
        }

        public string PatName
        {
            get { return _patName; }
            set { _patName = value; }
        }

        public int? PatBirthDate
        {
            get { return _patBirthDate; }
            set { _patBirthDate = value; }
        }

        public string PatSex
        {
            get { return _patSex; }
            set { _patSex = value; }
        }

        public int NumStudies
        {
            get { return _numStudies; }
            set { _numStudies = value; }
        }

        public int NumSeries
        {
            get { return _numSeries; }
            set { _numSeries = value; }
        }

        public int NumImages
        {
            get { return _numImages; }
            set { _numImages = value; }
        }

        public double PatSizeKB
        {
            get { return _patSizeKB; }
            set { _patSizeKB = value; }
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

        public string EmailAddr
        {
            get { return _emailAddr; }
            set { _emailAddr = value; }
        }

        public DateTime LastModified
        {
            get { return _lastModified; }
            set { _lastModified = value; }
        }

        public bool? Exported
        {
            get { return _exported; }
            set { _exported = value; }
        }

        public sbyte? ExportFailCode
        {
            get { return _exportFailCode; }
            set { _exportFailCode = value; }
        }

        public bool? SFTPUploaded
        {
            get { return _sftpUploaded; }
            set { _sftpUploaded = value; }
        }

        public string PhoneNum
        {
            get { return _phoneNum; }
            set { _phoneNum = value; }
        }

        public bool? ObmelorMDPUploaded
        {
            get { return _obmelorMDPUploaded; }
            set { _obmelorMDPUploaded = value; }
        }
    }
}
