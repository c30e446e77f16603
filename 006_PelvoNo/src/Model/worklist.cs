/*
 * Flat record of one work order: an integer id plus patient, physician, procedure and scheduling
 * details, mostly as strings, with dates, times and weight nullable so an absent value stays null
 * rather than a default.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace PelvoNo.Model
{
    public class worklist
    {
        /// <summary>
        /// Sets nothing, so a new instance has WorkOrderID 0 and every other property null.
        /// </summary>
        public worklist()
        {
        }

        public int WorkOrderID { get; set; }
        public string ACCESSION_NUMBER { get; set; }
        public string MODALITY { get; set; }
        public string INSTITUTION_NAME { get; set; }
        /// <summary>
        /// Holds the name as text; no RefNo links this record to a referring-physician entry.
        /// </summary>
        public string REFERRING_PHYSICIAN_NAME { get; set; }
        public string PATIENT_NAME { get; set; }
        public string PATIENT_ID { get; set; }
        public Nullable<System.DateTime> PATIENT_BIRTH_DATE { get; set; }
        public string PATIENT_SEX { get; set; }
        public Nullable<double> PATIENT_WEIGHT { get; set; }
        public string STUDY_INSTANCE_UID { get; set; }
        public string ADMISSION_ID { get; set; }
        public string REQUESTING_PHYSICIAN { get; set; }
        public string REQUESTED_PROCEDURE_ID { get; set; }
        public string REQUESTED_PROCEDURE_DESCRIPTION { get; set; }
        public string REQUESTED_PROCEDURE_PRIORITY { get; set; }
        public string SCHEDULED_STATION_AE_TITLE { get; set; }
        public Nullable<System.DateTime> SCHEDULED_PROCEDURE_STEP_START_DATE { get; set; }
        /// <summary>
        /// Start date and start time are separate DateTime values, so each carries a full
        /// date-and-time and either can be null on its own.
        /// </summary>
        public Nullable<System.DateTime> SCHEDULED_PROCEDURE_STEP_START_TIME { get; set; }
        public string SCHEDULED_PROCEDURE_STEP_DESCRIPTION { get; set; }
        public string SCHEDULED_PROCEDURE_STEP_ID { get; set; }
        public string SCHEDULED_PROCEDURE_STEP_LOCATION { get; set; }
        public string SCHEDULED_PERFORMING_PHYSICIAN_NAME { get; set; }
        public string REASON_FOR_THE_REQUESTED_PROCEDURE { get; set; }
        public string HL7_MESSAGE { get; set; }
        public Nullable<System.DateTime> LAST_MENSTRUAL_DATE  { get; set; }
    }
}
