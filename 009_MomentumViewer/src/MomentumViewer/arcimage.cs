/*
 * Holds the values of one image record as get/set properties, each reading and writing its own
 * private field with no checks, conversion or side effects. The series ID, index, cine duration
 * and all the flags are nullable, so they can be unknown (null) as distinct from zero or false.
 * ID, number, size, date and time always carry a value and default to 0.
 */
namespace MomentumViewer
{
    public class arcimage
    {
        int _intImaID;
        string _strImaInstID;
        int? _intSerIDD;
        string _strSOPClassID;
        int _intImaNum;
        int? _intImaIndex;
        int _intFileSizeKB;
        string _strPath;
        string _strSendingAE;
        /// <summary>
        /// The insert moment is split across two fields, an integer date here and a double time
        /// next. Nothing in this class ties them together or checks them against each other.
        /// </summary>
        int _intInsertDate;
        double _dInsertTime;
        bool? _blImaHidden;
        bool? _blExported;
        bool? _blArchived;
        bool? _blThumbCreated;
        bool? _blIsCine;
        int? _intCineDuraion;
        bool? _blEncrypted;
        bool? _blConverted;

        public int IntImaID
        {
            get { return _intImaID; }
            set { _intImaID = value; }
        }

        public string ImaInstID // Instance ID
        {
            get { return _strImaInstID; }
            set { _strImaInstID = value; }
        }

        /// <summary>
        /// Backed by _intSerIDD; the property and field names differ, so search for both when
        /// tracing where the series ID is written.
        /// </summary>
        public int? IntSerID
        {
            get { return _intSerIDD; }
            set { _intSerIDD = value; }
        }

        public string SOPClassID
        {
            get { return _strSOPClassID; }
            set { _strSOPClassID = value; }
        }

        public int ImaNum
        {
            get { return _intImaNum; }
            set { _intImaNum = value; }
        }

        public int? ImaIndex
        {
            get { return _intImaIndex; }
            set { _intImaIndex = value; }
        }

        /// <summary>
        /// Size is kept as whatever whole number of kilobytes the caller sets; no rounding or unit
        /// conversion happens here.
        /// </summary>
        public int FileSizeKB
        {
            get { return _intFileSizeKB; }
            set { _intFileSizeKB = value; }
        }

        public string Path
        {
            get { return _strPath; }
            set { _strPath = value; }
        }

        public string SendingAE
        {
            get { return _strSendingAE; }
            set { _strSendingAE = value; }
        }

        public int InsertDate
        {
            get { return _intInsertDate; }
            set { _intInsertDate = value; }
        }

        public double InsertTime
        {
            get { return _dInsertTime; }
            set { _dInsertTime = value; }
        }

        public bool? ImaHidden
        {
            get { return _blImaHidden; }
            set { _blImaHidden = value; }
        }

        public bool? Exported
        {
            get { return _blExported; }
            set { _blExported = value; }
        }

        public bool? Archived
        {
            get { return _blArchived; }
            set { _blArchived = value; }
        }

        public bool? ThumbCreated
        {
            get { return _blThumbCreated; }
            set { _blThumbCreated = value; }
        }

        public bool? IsCine
        {
            get { return _blIsCine; }
            set { _blIsCine = value; }
        }

        /// <summary>
        /// Reads and writes _intCineDuraion, whose spelling differs from the property's. No rule
        /// links it to IsCine, so a duration can be set while IsCine is false or null.
        /// </summary>
        public int? CineDuration
        {
            get { return _intCineDuraion; }
            set { _intCineDuraion = value; }
        }

        public bool? Encrypted
        {
            get { return _blEncrypted; }
            set { _blEncrypted = value; }
        }

        public bool? Converted
        {
            get { return _blConverted; }
            set { _blConverted = value; }
        }
    }
}
