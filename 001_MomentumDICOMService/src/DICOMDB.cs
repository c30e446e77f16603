namespace MomentumDICOMService {
    using CodeHelpers;
    using DICOMSharp.Logging;
    using DICOMSharp.Network.Connections;
    using MomentumIPC;
    using PelvoNo;
    using System.Collections.Generic;

    public partial class DICOMDB {
        /// <summary>
        /// Static and readonly, so one table is shared by every DICOMDB instance.
        /// </summary>
        private static readonly Dictionary<uint, ElementRecord> primaryTagHandlers;

        private static readonly Dictionary<uint, ElementRecord> secondaryTagHandlers;

        private bool importInProgress;
        private bool archiveSetupComplete;

        private long lastPurgeTicks;
        private long lastCheckTicks;

        /// <summary>
        /// Keyed by string, so each key maps to at most one entity.
        /// </summary>
        public Dictionary<string, ApplicationEntity> EntityList;

        /// <summary>
        ///     The maximum database size, in megabytes.
        /// </summary>
        public uint MaxDBSizeMB;

        private readonly DBHelper dbHelper;
        private readonly ILogger logger;

        /// <summary>
        ///     Whether or not to log verbosely in the logfiles.
        /// </summary>
        public bool VerboseLogging;
        /// <summary>
        ///     The path where the raw DCM files should be for retrieval.
        /// </summary>
        public string DBImagesPath;
        /// <summary>
        ///     Whether or not to accept a file where the patient name and/or ID are
        ///     null or blank.
        /// </summary>
        public bool AcceptBlankPatientNameAndId = ResourceData.ReadInt32(4116) != 0;
        /// <summary>
        ///     Momentum Tools interface.
        /// </summary>
        public MomentumTools momentumTools;

        public bool ValidLicenseLoaded;

        public bool HL7Enabled;
        public bool ECWHL7Enabled;
        public bool ObmelorMDPEnabled;
        public bool WorklistReferringPhysicianEnabled;

        public bool OrderDataIsNotPresent;
        public bool ParallelImport;

        /// <summary>
        /// AcceptBlankPatientNameAndId is already read from stored values by its field initializer
        /// before this body runs.
        /// </summary>
        public DICOMDB(ILogger logger, DBHelper db, bool VerboseLogging = false) {
            this.logger = logger;
            dbHelper = db;

            // The parameter shares the field's name, so "this." is needed to assign the field
            // rather than the parameter to itself.
            this.VerboseLogging = VerboseLogging;

            // These calls receive this instance after logger and dbHelper are assigned.
            InstanceHolder33.Invoke(this, ResourceData.ReadInt32(4120));
            DefaultHolder063.Invoke(this, ResourceData.ReadInt32(4124));
            // The stored value is an Int32 cast to uint, so a negative value wraps to a large
            // limit (-1 becomes 4294967295 MB).
            MaxDBSizeMB = (uint)ResourceData.ReadInt32(4128);
            SelfHolder42.Invoke(this);
        }
    }
}
