using System;

namespace PelvoNo.Model
{
    public class sftpuploadlog
    {
        // Fields
        private int intLogID;
        private int intPatID;
        private int intStuID;
        private string hl7File;
        /// <summary>
        /// Nullable, so a row can be in one of three states: uploaded, not uploaded, or never
        /// recorded (null). Code that reads it must handle null separately from false.
        /// </summary>
        private bool? uploaded;
        private DateTime insertDate;

        // Methods
        public sftpuploadlog()
        {
        }

        // Properties
        public int IntLogID
        {
            get
            {
                return this.intLogID;
            }
            set
            {
                this.intLogID = value;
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

        public string HL7File
        {
            get
            {
                return this.hl7File;
            }
            set
            {
                this.hl7File = value;
            }
        }

        public bool? Uploaded
        {
            get
            {
                return this.uploaded;
            }
            set
            {
                this.uploaded = value;
            }
        }

        public DateTime InsertDate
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

        /// <summary>
        /// The study-watch record of the study (HL7 import), and whether the upload went to IIS.
        /// </summary>
        public int StudyWatchID { get; set; }
        public bool IsIIS { get; set; }
    }
}
