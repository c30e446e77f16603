/*
 * Holds one log entry as plain get/set properties over private fields, with no logic, so each
 * value is stored and returned unchanged. FullMessage and FullMessageNoPHI are separate fields,
 * and nothing here derives one from the other, so the caller must fill both.
 */
namespace PelvoNo.Model
{
    public class dicomerrorlogbuffer
    {
        /// <summary>
        /// LogNo and Position are long, so they hold values past the int limit of 2,147,483,647
        /// without wrapping.
        /// </summary>
        private long logNo;
        private long position;
        /// <summary>
        /// EventTime is a non-nullable DateTime, so an entry never given a time reads
        /// DateTime.MinValue.
        /// </summary>
        private System.DateTime eventTime;
        /// <summary>
        /// EventType and DICOMEventType are sbyte codes in -128..127. Their meanings are not
        /// defined here, and nothing limits them to known values.
        /// </summary>
        private sbyte eventType;
        private sbyte dicomEventType;
        private string shortMessage;
        private string fullMessage;
        private string fullMessageNoPHI;
        /// <summary>
        /// This is a string, not an Exception object, so only the text the caller stores is kept.
        /// The stack and type are lost unless they are written into it.
        /// </summary>
        private string exception;

        public long LogNo
        {
            get
            {
                return this.logNo;
            }
            set
            {
                this.logNo = value;
            }
        }

        public long Position
        {
            get
            {
                return this.position;
            }
            set
            {
                this.position = value;
            }
        }

        public System.DateTime EventTime
        {
            get
            {
                return this.eventTime;
            }
            set
            {
                this.eventTime = value;
            }
        }

        public sbyte EventType
        {
            get
            {
                return this.eventType;
            }
            set
            {
                this.eventType = value;
            }
        }

        public sbyte DICOMEventType
        {
            get
            {
                return this.dicomEventType;
            }
            set
            {
                this.dicomEventType = value;
            }
        }

        public string ShortMessage
        {
            get
            {
                return this.shortMessage;
            }
            set
            {
                this.shortMessage = value;
            }
        }

        public string FullMessage
        {
            get
            {
                return this.fullMessage;
            }
            set
            {
                this.fullMessage = value;
            }
        }

        public string FullMessageNoPHI
        {
            get
            {
                return this.fullMessageNoPHI;
            }
            set
            {
                this.fullMessageNoPHI = value;
            }
        }

        public string Exception
        {
            get
            {
                return this.exception;
            }
            set
            {
                this.exception = value;
            }
        }
    }
}
