/*
 * Holds one access-code record as independent get/set properties over private fields, with no
 * validation or logic, so values pass through unchanged. A new instance has IntCodeID and
 * AccessCode at 0, InsertDate at DateTime.MinValue, the strings null, and the nullable dates and
 * PinCode null.
 */
namespace PelvoNo.Model
{
    public class cloudaccesscode
    {
        private int intCodeID;
        private string patID;
        private string patName;
        private System.Nullable<System.DateTime> patBirthDate;
        /// <summary>
        /// Because AccessCode is a plain int, leading zeros are not kept: text "0123" parsed into
        /// it is stored and returned as 123. Callers that need a fixed width must pad when
        /// formatting.
        /// </summary>
        private int accessCode;
        private string emailAddr;
        /// <summary>
        /// Unlike the other dates, InsertDate is not nullable and can never be unset, so an
        /// unassigned value reads as DateTime.MinValue rather than null.
        /// </summary>
        private System.DateTime insertDate;
        /// <summary>
        /// PinCode is nullable while AccessCode is not, so here null means no pin was set and 0 is
        /// a real value.
        /// </summary>
        private System.Nullable<int> pinCode;
        private string phoneNum;
        private System.Nullable<System.DateTime> studyDate;

        public int IntCodeID
        {
            get
            {
                return this.intCodeID;
            }
            set
            {
                this.intCodeID = value;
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

        public string PatName
        {
            get
            {
                return this.patName;
            }
            set
            {
                this.patName = value;
            }
        }

        public System.Nullable<System.DateTime> PatBirthDate
        {
            get
            {
                return this.patBirthDate;
            }
            set
            {
                this.patBirthDate = value;
            }
        }

        public int AccessCode
        {
            get
            {
                return this.accessCode;
            }
            set
            {
                this.accessCode = value;
            }
        }

        public string EmailAddr
        {
            get
            {
                return this.emailAddr;
            }
            set
            {
                this.emailAddr = value;
            }
        }

        public System.DateTime InsertDate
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

        public System.Nullable<int> PinCode
        {
            get
            {
                return this.pinCode;
            }
            set
            {
                this.pinCode = value;
            }
        }

        public string PhoneNum
        {
            get
            {
                return this.phoneNum;
            }
            set
            {
                this.phoneNum = value;
            }
        }

        public System.Nullable<System.DateTime> StudyDate
        {
            get
            {
                return this.studyDate;
            }
            set
            {
                this.studyDate = value;
            }
        }
    }
}
