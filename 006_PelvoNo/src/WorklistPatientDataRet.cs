using System;

namespace PelvoNo
{
    /// <summary>
    /// Result of a worklist lookup. A default instance leaves ErrorMsg null, while both
    /// constructors set it to String.Empty.
    /// </summary>
    public struct WorklistPatientDataRet
    {
        public bool Success;
        public bool FoundAppointmentData;
        public bool FoundOrderData;

        public string ErrorMsg;

        public PatientStudyData PatientStudy;

        /// <summary>
        /// The ObmelorMDPAgentRet.FailCode of a worklist post.
        /// </summary>
        public int iFailCode;

        public WorklistPatientDataRet(bool inpSuccess)
        {
            Success = inpSuccess;
            FoundAppointmentData = false;
            FoundOrderData = false;
            ErrorMsg = String.Empty;
            PatientStudy = new PatientStudyData(false);
            iFailCode = 0;
        }

        /// <summary>
        /// The second argument sets FoundAppointmentData.
        /// </summary>
        public WorklistPatientDataRet(bool inpSucess, bool inpFilledInMissingData, bool inpFoundOrderData)
        {
            Success = inpSucess;
            FoundAppointmentData = inpFilledInMissingData;
            FoundOrderData = inpFoundOrderData;
            ErrorMsg = String.Empty;
            PatientStudy = new PatientStudyData(false);
            iFailCode = 0;
        }

        /// <summary>
        /// The result of a worklist post: successful for FailCode.Successful, with the message.
        /// </summary>
        public WorklistPatientDataRet(int inpFailCode, string inpMsg)
            : this(inpFailCode == (int)ObmelorMDPAgentRet.FailCode.Successful)
        {
            iFailCode = inpFailCode;
            ErrorMsg = inpMsg;
        }

        #region Comparison Methods
        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">Object to compare with</param>
        /// <returns>True if equal, false if not</returns>
        public override bool Equals(object obj)
        {
            if (obj is WorklistPatientDataRet other)
            {
                // ErrorMsg is compared ordinally, so a null message and String.Empty are not
                // equal. A default instance therefore never equals one built by a constructor.
                return Success == other.Success
                    && FoundAppointmentData == other.FoundAppointmentData
                    && FoundOrderData == other.FoundOrderData
                    && ErrorMsg == other.ErrorMsg
                    && PatientStudy.Equals(other.PatientStudy);
            }
            return false;
        }

        /// <summary>
        /// Returns the hash code for this object.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // Hashes the same fields Equals compares, so equal results get equal hash codes.
            return (Success, FoundAppointmentData, FoundOrderData, ErrorMsg, PatientStudy).GetHashCode();
        }

        public static bool operator ==(WorklistPatientDataRet left, WorklistPatientDataRet right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(WorklistPatientDataRet left, WorklistPatientDataRet right)
        {
            return !(left == right);
        }
        #endregion
    }
}
