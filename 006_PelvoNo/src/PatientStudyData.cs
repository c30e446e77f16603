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
    }
}
