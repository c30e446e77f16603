
/*
 * Holds one image record as plain mutable state: each private field is read and written only
 * through the public property of the same name, with no checks, defaults or derived values.
 * Nothing runs on assignment, so callers must keep any link between values themselves, such as
 * between IsCine and CineDuration. Non-nullable members start at zero, strings at null and the
 * nullable flags at null. A flag that was never set therefore cannot be told apart from one set to
 * null.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace PelvoNo.Model
{
    public class arcimage
    {
        private int _intImaID;
        private string _imaInstID;
        /// <summary>
        /// Nullable, unlike IntImaID, so an image may carry no series number; its name matches
        /// arcseries.IntSerID, which is a plain int there.
        /// </summary>
        private int? _intSerID;
        private string _sopClassID;
        private int _imaNum;
        private int? _imaIndex;
        /// <summary>
        /// Whole kilobytes held in an int, whereas arcpatient keeps its size as a double; nothing
        /// here converts or rounds between them.
        /// </summary>
        private int _fileSizeKB;
        private string _path;
        private string _sendingAE;
        /// <summary>
        /// Date and time are kept as two separate fields, an int and a double, and nothing in this
        /// class combines or validates them.
        /// </summary>
        private int _insertDate;
        private double _insertTime;
        /// <summary>
        /// Each bool? flag from here down has three states (true, false and null), so callers
        /// testing it must decide how null counts.
        /// </summary>
        private bool? _imaHidden;
        private bool? _exported;
        private bool? _archived;
        private bool? _thumbCreated;
        private bool? _isCine;
        /// <summary>
        /// Nullable and independent of IsCine; setting either one leaves the other unchanged.
        /// </summary>
        private int? _cineDuration;
        private bool? _encrypted;
        private bool? _converted;

        public int IntImaID
        {
            get { return _intImaID; }
            set { _intImaID = value; }
        }

        public string ImaInstID
        {
            get { return _imaInstID; }
            set { _imaInstID = value; }
        }

        public int? IntSerID
        {
            get { return _intSerID; }
            set { _intSerID = value; }
        }

        public string SOPClassID
        {
            get { return _sopClassID; }
            set { _sopClassID = value; }
        }

        public int ImaNum
        {
            get { return _imaNum; }
            set { _imaNum = value; }
        }

        public int? ImaIndex
        {
            get { return _imaIndex; }
            set { _imaIndex = value; }
        }

        public int FileSizeKB
        {
            get { return _fileSizeKB; }
            set { _fileSizeKB = value; }
        }

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        public string SendingAE
        {
            get { return _sendingAE; }
            set { _sendingAE = value; }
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

        public bool? ImaHidden
        {
            get { return _imaHidden; }
            set { _imaHidden = value; }
        }

        public bool? Exported
        {
            get { return _exported; }
            set { _exported = value; }
        }

        public bool? Archived
        {
            get { return _archived; }
            set { _archived = value; }
        }

        public bool? ThumbCreated
        {
            get { return _thumbCreated; }
            set { _thumbCreated = value; }
        }

        public bool? IsCine
        {
            get { return _isCine; }
            set { _isCine = value; }
        }

        public int? CineDuration
        {
            get { return _cineDuration; }
            set { _cineDuration = value; }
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
    }
}
