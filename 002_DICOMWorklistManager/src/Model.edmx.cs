/*
 * Entity classes and the Entity Framework context for the worklist database. Each wl* class maps a
 * lookup or settings table with an int number column plus name columns; wlpatient holds several
 * patient fields. worklist holds one scheduled order row and also carries drop-down choice lists
 * for views. worklistEntities exposes every class as a DbSet and takes its mapping from the
 * connection string named worklistEntities, refusing to build a model by Code First conventions.
 */
namespace DICOMWorklistManager {
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;

    /// <summary>
    /// One choosable AE title; initDropDowns seeds "AETITLE" into an empty table, matching the
    /// DefaultScheduledStationAETitle default.
    /// </summary>
    public class wlaetitle
    {
        public int AENo {
            get;
            set;
        }
        public string AETitleName {
            get;
            set;
        }
    }
}
namespace DICOMWorklistManager {
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;

    /// <summary>
    /// One application setting stored as a string pair. initWLManagerConfig keys a dictionary by
    /// SettingName, so names must be unique. Every value is text, including numeric ones such as
    /// "5".
    /// </summary>
    public class wlmanagerconfig
    {
        public int ConfNo {
            get;
            set;
        }
        public string SettingName {
            get;
            set;
        }
        public string SettingValue {
            get;
            set;
        }
    }
}
namespace DICOMWorklistManager {
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;

    /// <summary>
    /// Modality code lookup; seeded with "US" when empty, the same value as the DefaultModality
    /// setting.
    /// </summary>
    public class wlmodality
    {
        public int ModalityNo {
            get;
            set;
        }
        public string ModalityCode {
            get;
            set;
        }
    }
}
namespace DICOMWorklistManager {
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;

    /// <summary>
    /// Patient record; birth date and weight are nullable, so a patient can be stored without them.
    /// </summary>
    public class wlpatient
    {
        public int PatNo {
            get;
            set;
        }
        public string PatID {
            get;
            set;
        }
        public string PatName {
            get;
            set;
        }
        public Nullable<System.DateTime> PatBirthDate {
            get;
            set;
        }
        public string PatSex {
            get;
            set;
        }
        public Nullable<decimal> PatWeight {
            get;
            set;
        }
    }
}
namespace DICOMWorklistManager {
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;

    /// <summary>
    /// Lookup of performing physician names; startup seeds nothing here, so the table can start
    /// empty.
    /// </summary>
    public class wlperformingphysician
    {
        public int PerfNo {
            get;
            set;
        }
        public string PerformingPhysicianName {
            get;
            set;
        }
    }
}
namespace DICOMWorklistManager {
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;

    /// <summary>
    /// Lookup of procedure description names; startup does not seed it.
    /// </summary>
    public class wlproceduredescription
    {
        public int ProcDescNo {
            get;
            set;
        }
        public string ProcedureDescriptionName {
            get;
            set;
        }
    }
}
namespace DICOMWorklistManager {
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;

    /// <summary>
    /// Lookup of procedure location names; seeded with "Location" when empty, matching
    /// DefaultScheduledProcedureStepLocation.
    /// </summary>
    public class wlprocedurelocation
    {
        public int ProcLocNo {
            get;
            set;
        }
        public string ProcedureLocationName {
            get;
            set;
        }
    }
}
namespace DICOMWorklistManager {
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;

    /// <summary>
    /// Lookup of procedure reason names; startup does not seed it.
    /// </summary>
    public class wlprocedurereason
    {
        public int ProcReasonNo {
            get;
            set;
        }
        public string ProcedureReasonName {
            get;
            set;
        }
    }
}
namespace DICOMWorklistManager {
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;

    /// <summary>
    /// Lookup of referring physician names; startup does not seed it.
    /// </summary>
    public class wlreferringphysician
    {
        public int RefNo {
            get;
            set;
        }
        public string ReferringPhysicianName {
            get;
            set;
        }
    }
}
namespace DICOMWorklistManager {
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;

    /// <summary>
    /// Lookup of requesting physician names; startup does not seed it.
    /// </summary>
    public class wlrequestingphysician
    {
        public int ReqNo {
            get;
            set;
        }
        public string RequestingPhysicianName {
            get;
            set;
        }
    }
}
namespace DICOMWorklistManager {
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;

    /// <summary>
    /// One worklist entry. Entity Framework maps only its properties, and the upper-case property
    /// names are used as they stand.
    /// </summary>
    public class worklist
    {
        /// <summary>
        /// Public fields, not properties, so Entity Framework leaves them out of the mapping. They
        /// carry drop-down option lists to a view along with the row and are never stored.
        /// </summary>
        public System.Web.Mvc.SelectList AETitles;
        public System.Web.Mvc.SelectList Modalities;
        public System.Web.Mvc.SelectList ProcedureLocations;
        public System.Web.Mvc.SelectList ProcedureIDs;
        public System.Web.Mvc.SelectList ProcedureDescriptions;
        public System.Web.Mvc.SelectList ProcedureReasons;
        public System.Web.Mvc.SelectList ReferringPhysicians;
        public System.Web.Mvc.SelectList RequestingPhysicians;
        public System.Web.Mvc.SelectList PerformingPhysicians;
        /// <summary>
        /// Unlike most lists above, these two have no lookup table in worklistEntities.
        /// </summary>
        public System.Web.Mvc.SelectList PatientSexValues;
        public System.Web.Mvc.SelectList ProcedurePriorities;

    
        public int WorkOrderID {
            get;
            set;
        }
    
        public string ACCESSION_NUMBER {
            get;
            set;
        }

        public string MODALITY {
            get;
            set;
        }

        public string INSTITUTION_NAME {
            get;
            set;
        }

        public string REFERRING_PHYSICIAN_NAME {
            get;
            set;
        }

        public string PATIENT_NAME {
            get;
            set;
        }

        public string PATIENT_ID {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so an entry can be saved without a birth date.
        /// </summary>
        public Nullable<System.DateTime> PATIENT_BIRTH_DATE {
            get;
            set;
        }

        public string PATIENT_SEX {
            get;
            set;
        }

        public Nullable<decimal> PATIENT_WEIGHT {
            get;
            set;
        }

        public string STUDY_INSTANCE_UID {
            get;
            set;
        }

        public string ADMISSION_ID {
            get;
            set;
        }

        public string REQUESTING_PHYSICIAN {
            get;
            set;
        }

        public string REQUESTED_PROCEDURE_ID {
            get;
            set;
        }

        public string REQUESTED_PROCEDURE_DESCRIPTION {
            get;
            set;
        }

        public string REQUESTED_PROCEDURE_PRIORITY {
            get;
            set;
        }

        public string SCHEDULED_STATION_AE_TITLE {
            get;
            set;
        }    

        /// <summary>
        /// Date and time are separate nullable DateTime columns, each holding a full DateTime.
        /// OnlyDateFormat and OnlyTimeFormat can display just the relevant part.
        /// </summary>
        public Nullable<System.DateTime> SCHEDULED_PROCEDURE_STEP_START_DATE {
            get;
            set;
        }

        public Nullable<System.DateTime> SCHEDULED_PROCEDURE_STEP_START_TIME {
            get;
            set;
        }

        public string SCHEDULED_PROCEDURE_STEP_DESCRIPTION {
            get;
            set;
        }

        public string SCHEDULED_PROCEDURE_STEP_ID {
            get;
            set;
        }
    
        public string SCHEDULED_PROCEDURE_STEP_LOCATION {
            get;
            set;
        }    

        public string SCHEDULED_PERFORMING_PHYSICIAN_NAME    {
            get;
            set;
        }

        public string REASON_FOR_THE_REQUESTED_PROCEDURE    {
            get;
            set;
        }

        public string HL7_MESSAGE {
            get;
            set;
        }

        /// <summary>
        /// Nullable; the column is optional for every entry.
        /// </summary>
        public Nullable<System.DateTime> LAST_MENSTRUAL_DATE {
            get;
            set;
        }
    }
}
namespace DICOMWorklistManager {
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;

    /// <summary>
    /// Database-first context used by startup seeding and elsewhere; every table above is reached
    /// through one of its sets.
    /// </summary>
    public class worklistEntities : DbContext
    {
        /// <summary>
        /// With the "name=" form, Entity Framework requires a connection string of that name in the
        /// configuration file and throws if it is missing. It does not treat the text as a database
        /// name.
        /// </summary>
        public worklistEntities()
            : base("name=worklistEntities")
        {
        }
    
        /// <summary>
        /// Throwing here blocks model building by Code First conventions, so the mapping must come
        /// from the EDMX metadata named in the connection string. A plain connection string makes
        /// first use of the context fail with this exception.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
    
        /// <summary>
        /// DbContext assigns these settable sets during construction, so they are not null once the
        /// constructor returns.
        /// </summary>
        public virtual DbSet<wlaetitle> wlaetitles { get; set; }
        public virtual DbSet<wlmanagerconfig> wlmanagerconfigs { get; set; }
        public virtual DbSet<wlmodality> wlmodalities { get; set; }
        public virtual DbSet<wlpatient> wlpatients { get; set; }
        public virtual DbSet<wlperformingphysician> wlperformingphysicians { get; set; }
        public virtual DbSet<wlproceduredescription> wlproceduredescriptions { get; set; }
        public virtual DbSet<wlprocedurelocation> wlprocedurelocations { get; set; }
        public virtual DbSet<wlprocedurereason> wlprocedurereasons { get; set; }
        public virtual DbSet<wlreferringphysician> wlreferringphysicians { get; set; }
        public virtual DbSet<wlrequestingphysician> wlrequestingphysicians { get; set; }
        public virtual DbSet<worklist> worklists { get; set; }
    }
}
