using System;

namespace PelvoNo
{
    /// <summary>
    /// What the worklist looks up at the Obmelor agent: the accession number, the patient and the
    /// study date.
    /// </summary>
    public class AccessionNumberData
    {
        public string AccessionNumber;
        public string PatientID;
        public DateTime StudyDate;
    }
}
