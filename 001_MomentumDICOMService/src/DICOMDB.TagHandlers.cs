/*
 * Builds two static lookup tables that map a DICOM tag number (a uint) to an ElementRecord pairing
 * that tag with an upper-case name string and a .NET type. Each table is filled by staging records
 * in a temporary list and then copying them into a dictionary keyed by each record's Tag. The
 * first table covers patient, study, series and instance attributes, with dates typed as int and
 * times as float. The second covers request and scheduled-procedure attributes, with dates and
 * times typed as DateTime.
 */
using DICOMSharp.Data.Tags;
using System;
using System.Collections.Generic;

namespace MomentumDICOMService {
    public partial class DICOMDB {

        /// <summary>
        /// A static constructor runs once, before the type is first used. If any Add below throws,
        /// the runtime wraps the error in a TypeInitializationException, and every later use of
        /// DICOMDB fails the same way.
        /// </summary>
        static DICOMDB()
        {
            // Both fields are assigned before any entries are added, so once the type is
            // initialized, readers see non-null tables.
            primaryTagHandlers = new Dictionary<uint, ElementRecord>();
            secondaryTagHandlers = new Dictionary<uint, ElementRecord>();

            // The list only stages records. Lookups go through the dictionary by tag, so the order
            // of these lines does not affect which record a tag finds.
            List<ElementRecord> client = new List<ElementRecord>();
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.PatientID, "PATIENTID", typeof(string), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.PatientName, "PATIENTNAME", typeof(string), true));
            // Dates in this table use int, while the second table types the same PatientBirthDate
            // tag as DateTime. The type a caller gets therefore depends on which table it
            // consults.
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.PatientBirthDate, "PATIENTDOB", typeof(int), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.PatientSex, "PATIENTSEX", typeof(string), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.NumberOfPatientRelatedStudies, "PATIENTSTUDIES", typeof(int), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.NumberOfPatientRelatedSeries, "PATIENTSERIES", typeof(int), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.NumberOfPatientRelatedInstances, "PATIENTINSTANCES", typeof(int), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.StudyInstanceUID, "STUDYINSTANCEUID", typeof(string), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.StudyID, "STUDYID", typeof(string), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.StudyDate, "STUDYDATE", typeof(int), true));
            // Times in this table use float, unlike the DateTime used for
            // ScheduledProcedureStepStartTime in the second table.
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.StudyTime, "STUDYTIME", typeof(float), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.AccessionNumber, "ACCESSIONNO", typeof(string), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.Modality, "MODALITY", typeof(string), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.ReferringPhysicianName, "REFERRINGPHYSICIANNAME", typeof(string), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.PerformingPhysicianName, "PERFORMINGPHYSICIANNAME", typeof(string), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.StudyDescription, "STUDYDESCRIPTION", typeof(string), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.InstitutionalDepartmentName, "INSTITUTIONDEPARTMENTNAME", typeof(string), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.NumberOfStudyRelatedSeries, "STUDYSERIES", typeof(int), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.NumberOfStudyRelatedInstances, "STUDYINSTANCES", typeof(int), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.SeriesInstanceUID, "SERIESINSTANCEUID", typeof(string), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.SeriesDate, "SERIESDATE", typeof(int), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.SeriesTime, "SERIESTIME", typeof(float), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.SeriesNumber, "SERIESNO", typeof(int), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.SeriesDescription, "SERIESDESCRIPTION", typeof(string), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.BodyPartExamined, "BODYPART", typeof(string), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.NumberOfSeriesRelatedInstances, "SERIESINSTANCES", typeof(int), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.SOPInstanceUID, "SOPINSTANCEUID", typeof(string), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.InstanceNumber, "INSTANCENO", typeof(int), true));
            client.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.SourceApplicationEntityTitle, "AETITLE", typeof(string), true));
            foreach (ElementRecord tag in client)
            {
                // Dictionary.Add throws ArgumentException on a key that is already present, so the
                // table accepts each tag once. All 29 tags staged above are distinct; adding a
                // repeat of any of them would break type initialization.
                primaryTagHandlers.Add(tag.Tag, tag);
            }

            // This is a separate dictionary, so tags that are already in the first table, such as
            // PatientID, PatientName and AccessionNumber, can appear again here under different
            // names and types without colliding.
            List<ElementRecord> tags = new List<ElementRecord>();
            tags.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.AccessionNumber, "ACCESSIONNO", typeof(string), true));
            tags.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.Modality, "MODALITY", typeof(string), true));
            tags.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.InstitutionName, "INSTITUTION", typeof(string), true));
            tags.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.ReferringPhysicianName, "REFERRED", typeof(string), true));
            tags.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.PatientName, "PATIENT", typeof(string), true));
            tags.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.PatientID, "PATIENTNO", typeof(string), true));
            tags.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.PatientBirthDate, "BIRTHDATE", typeof(DateTime), true));
            tags.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.PatientSex, "GENDER", typeof(string), true));
            // Weight is the only decimal-typed entry in either table.
            tags.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.PatientWeight, "WEIGHT", typeof(decimal), true));
            tags.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.StudyInstanceUID, "STUDYUID", typeof(string), true));
            // AdmissionID is given the same name, PATIENTNO, as PatientID above. Because the keys
            // are the tags rather than the names, both entries are stored, and both resolve to
            // that one name.
            tags.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.AdmissionID, "PATIENTNO", typeof(string), true));
            tags.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.RequestingPhysician, "REQUESTER", typeof(string), true));
            tags.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.RequestedProcedureID, "REQUESTID", typeof(string), true));
            tags.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.RequestedProcedureDescription, "REQUESTPROC", typeof(string), true));
            tags.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.RequestedProcedurePriority, "REQUESTPRIORITY", typeof(string), true));
            tags.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.ScheduledStationAETitle, "REQUESTAE", typeof(string), true));
            // ScheduledStationName shares the name REQUESTAE with ScheduledStationAETitle on the
            // line above, for the same reason: the two distinct tags coexist as keys pointing to
            // one name.
            tags.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.ScheduledStationName, "REQUESTAE", typeof(string), true));
            tags.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.ScheduledProcedureStepStartDate, "REQUESTDATE", typeof(DateTime), true));
            tags.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.ScheduledProcedureStepStartTime, "REQUESTTIME", typeof(DateTime), true));
            tags.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.ScheduledProcedureStepDescription, "REQUESTSTEP", typeof(string), true));
            tags.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.ScheduledProcedureStepID, "REQUESTSTEPID", typeof(string), true));
            tags.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.ScheduledProcedureStepLocation, "REQUESTLOCATION", typeof(string), true));
            tags.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.ScheduledPerformingPhysicianName, "REQUESTREADER", typeof(string), true));
            tags.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.ReasonForTheRequestedProcedure, "REQUESTREASON", typeof(string), true));
            tags.Add(new ElementRecord(DICOMSharp.Data.Tags.DICOMTags.LastMenstrualDate, "MENSTRUAL", typeof(DateTime), true));
            foreach (ElementRecord tag in tags)
            {
                secondaryTagHandlers.Add(tag.Tag, tag);
            }
        }
    }
}
