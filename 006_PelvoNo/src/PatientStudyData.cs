using System;
using System.Collections.Generic;

namespace PelvoNo
{
    /// <summary>
    /// The patient and study of an export or a worklist query. Fields holds the export columns by
    /// name; a default value has none (null).
    /// </summary>
    public struct PatientStudyData
    {
        public Dictionary<string, object> Fields;
        public string PatientName, PatientID, PatientSex, AccessionNumber, StudyDesc, StudyID, Modality,
            ReferringPhysician, PerformingPhysician, DepartmentName, StrSeriesIDs, PhoneNum, EmailAddr;
        public DateTime PatientBirthDate, StudyDate, StudyDateTime;
        public int IntPatID, IntStuID;
        /// <summary>
        /// How the Obmelor upload addresses the document: as flowsheets, to the provider whatever
        /// the providers found, for a clinician's review.
        /// </summary>
        public bool bPopulateMDPFlowsheets, bMobileAddressingReceipientOverride, m_ClinicianReview;

        public PatientStudyData(bool inp_WithFields)
        {
            Fields = inp_WithFields ? new Dictionary<string, object>() : null;
            PatientName = PatientID = PatientSex = AccessionNumber = StudyDesc = StudyID = Modality = string.Empty;
            ReferringPhysician = PerformingPhysician = DepartmentName = StrSeriesIDs = PhoneNum = EmailAddr = string.Empty;
            PatientBirthDate = StudyDate = StudyDateTime = DateTime.MinValue;
            IntPatID = IntStuID = 0;
            bPopulateMDPFlowsheets = bMobileAddressingReceipientOverride = m_ClinicianReview = false;
        }

        /// <summary>
        /// A copy whose export columns are a dictionary of its own.
        /// </summary>
        public PatientStudyData Copy()
        {
            PatientStudyData copy = this;
            if (Fields != null)
            {
                var fields = new Dictionary<string, object>();
                foreach (KeyValuePair<string, object> entry in Fields)
                    fields[entry.Key] = entry.Value;
                copy.Fields = fields;
            }
            return copy;
        }

        /// <summary>
        /// The study as upload log lines name it: the patient's ID and name and the study date.
        /// </summary>
        public string GetStudyLabel()
        {
            return string.Concat(PatientID, " ", PatientName, " ", StudyDate.ToString("yyyy-MM-dd"));
        }

        /// <summary>
        /// The letter the study files under: the initial of the patient's name, upper case; empty
        /// without a name.
        /// </summary>
        public string DriveLetter()
        {
            return string.IsNullOrEmpty(PatientName) ? string.Empty : char.ToUpperInvariant(PatientName[0]).ToString();
        }

        /// <summary>
        /// The record numbers and study ID, without patient details, for log lines.
        /// </summary>
        public override string ToString()
        {
            return string.Concat("[IntPatID=", IntPatID.ToString(), ", IntStuID=", IntStuID.ToString(), ", StudyID=", StudyID, "]");
        }
    }
}
