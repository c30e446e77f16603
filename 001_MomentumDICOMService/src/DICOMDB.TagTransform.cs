/*
 * Part of DICOMDB that prepares the MomentumTools database helper, reports connection and setup
 * state, and offers private helpers for DICOM tag handling. InitMomentumTools creates the tools
 * object once. When asked, it copies the connection details held by dbHelper into that object,
 * connects, and then checks both the connection and that the named database exists. The remaining
 * properties are thin wrappers over fields kept elsewhere in the class, and their setters are
 * limited to the class or the assembly.
 */
using System;
using PelvoNo;
using System.Security.Cryptography;
using System.Xml.Serialization;
using DICOMSharp.Network;
using DICOMSharp.Data;
using DICOMSharp.Data.Dictionary;
using DICOMSharp.Data.Tags;
using DICOMSharp.Logging;

using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;
using System.Net.Security;

using Newtonsoft.Json;
using MomentumIPC;
using System.Runtime.Serialization.Json;
using System.Reflection.Emit;
using PelvoNo.Cloud;

namespace MomentumDICOMService
{
    public partial class DICOMDB
    {
        public bool InitMomentumTools(bool bConnectDB = true)
        {
            // With bConnectDB false nothing is connected and the method returns false, even though
            // the tools object now exists.
            bool bSuccess = false;
            // Created only on the first call; later calls reuse the same instance and its DBUtils,
            // so the connect step below reconfigures that existing helper.
            if (momentumTools == null) { momentumTools = new PelvoNo.MomentumTools() { m_DBUtils = new PelvoNo.Database.DBUtils() }; }
            if (bConnectDB == true) {
                momentumTools.m_DBUtils.SetConnectInfo(dbHelper.dbAddress, dbHelper.dbName, dbHelper.dbUserName, dbHelper.dbPassword, dbHelper.dbPort); momentumTools.m_DBUtils.ConnectDBHelper();
                bSuccess = momentumTools.m_DBUtils.TestDBConn();
                if (bSuccess)
                {
                    // VerifyDatabaseExists must return exactly 1 for success; any other result
                    // counts as failure.
                    bSuccess = momentumTools.m_DBUtils.VerifyDatabaseExists(dbHelper.dbName) == 1;
                }
            }
            return bSuccess;
        }

        public bool IsConnected
        {
            get
            {
                // Delegates to dbHelper, not to the MomentumTools connection made by
                // InitMomentumTools.
                return dbHelper.IsConnected;
            }
        }

        private bool IsWorklistTag(uint tagValue)
        {
            // True only for these eight tags, Modality and the scheduled station and procedure
            // step fields; every other tag returns false.
            if (tagValue == DICOMSharp.Data.Tags.DICOMTags.ScheduledStationAETitle ||
                tagValue == DICOMSharp.Data.Tags.DICOMTags.ScheduledProcedureStepStartDate ||
                tagValue == DICOMSharp.Data.Tags.DICOMTags.ScheduledProcedureStepStartTime ||
                tagValue == DICOMSharp.Data.Tags.DICOMTags.Modality ||
                tagValue == DICOMSharp.Data.Tags.DICOMTags.ScheduledPerformingPhysicianName ||
                tagValue == DICOMSharp.Data.Tags.DICOMTags.ScheduledProcedureStepDescription ||
                tagValue == DICOMSharp.Data.Tags.DICOMTags.ScheduledProcedureStepLocation ||            
                tagValue == DICOMSharp.Data.Tags.DICOMTags.ScheduledProcedureStepID)
                return true;
            return false;
        }

        /// <summary>
        /// Values without the resource prefix come back unchanged; for prefixed values the prefix
        /// is kept and only the remainder has each occurrence of one resource string replaced by
        /// another. A null value throws at StartsWith.
        /// </summary>
        private string TransformTagValue(string value)
        {
            string prefix = CodeHelpers.StringResources.ReadString(17043);
            if (value.StartsWith(prefix))
            {
                string key = value.Substring(prefix.Length);
                return prefix + key.Replace(CodeHelpers.StringResources.ReadString(17094), CodeHelpers.StringResources.ReadString(5722));
            }
            else return value;
        }

        /// <summary>
        /// Pairs a tag number with a name, the expected type of its value and whether it must be
        /// present.
        /// </summary>
        private struct ElementRecord
        {
            public uint Tag;
            public string Name;
            public Type ValueType;
            public bool IsMandatory;
            public ElementRecord(uint tag, string name, Type valueType, bool isMandatory)
            {
                Tag = tag;
                Name = name;
                ValueType = valueType;
                IsMandatory = isMandatory;
            }
        }

        public bool IsSetup
        {
            get
            {
                // Reports the importInProgress field; the setter is private, so only this class
                // changes it.
                return importInProgress;
            }
            private set
            {
                importInProgress = value;
            }
        }
        public bool IsArchiveSetup
        {
            get
            {
                return archiveSetupComplete;
            }
            private set
            {
                archiveSetupComplete = value;
            }
        }

        /// <summary>
        /// Total size in KB of all current filess: active + history
        /// </summary>
        public long TotalSizeKB 
        { 
            // Reads and writes the lastPurgeTicks field; the internal setter lets code in this
            // assembly update the value.
            get { return lastPurgeTicks; }
            internal set 
            {
                lastPurgeTicks = value;    
            }
        }
        /// <summary>
        /// Total size in KB of all archived filess: archive_active + archive_history
        /// </summary>
        public long TotalArchiveSizeKB
        {
            // Reads and writes the lastCheckTicks field, with the same internal-only setter.
            get { return lastCheckTicks; }
            internal set
            {
                lastCheckTicks = value;
            }
        }
    }
}
