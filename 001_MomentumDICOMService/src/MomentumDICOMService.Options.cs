/*
 * Loads and stores the Windows service's settings. LoadOptions reads the database connection,
 * DICOM listener identity, storage paths and feature flags from two configuration sources. It puts
 * them into fields of this class and into members of Database, DICOMDB, the licensing tools and
 * the globals. SaveOptions writes part of them back to the exe config only. Both methods need
 * Database.momentumTools to be set first and throw DICOMServiceException otherwise. Several string
 * keys get a built-in fallback when read as empty, and saving skips empty strings so stored values
 * are not replaced by blanks.
 */
using DICOMSharp.Network.Connections;
using DICOMSharp.Network.Workers;
using log4net;
using PelvoNo;
using System;
using System.ServiceProcess;
using System.Timers;

namespace MomentumDICOMService
{
    public partial class MomentumDICOMService : ServiceBase
    {
        /// <summary>
        /// Database.momentumTools must exist before any reads, because DebugMode, InstitutionName
        /// and UseDicomUuids are later written straight into it.
        /// </summary>
        private void LoadOptions()
        {
            if (Database.momentumTools == null)
            {
                throw new DICOMServiceException("LoadOptions() db.momentumTools.momentumTools == null");
            }

            string section = "MomentumDICOMService";
            string configFilename = "MomentumDICOMService.exe.config";

            // buff starts from the current dbType, and the current type is also the default passed
            // in. Afterwards only the MSSQL integer keeps MSSQL; any other stored number selects
            // MySQL.
            int buff = (dbType == DBHelper.DBType.MSSQL) ? (int)DBHelper.DBType.MSSQL : (int)DBHelper.DBType.MySQL;
            MomentumTools.Util.ReadIntegerValueFromConfig(section, configFilename, "DBType", ref buff, (int)((dbType == DBHelper.DBType.MySQL)? DBHelper.DBType.MySQL: DBHelper.DBType.MSSQL));
            if (buff == (int)DBHelper.DBType.MSSQL)
            {
                dbType = DBHelper.DBType.MSSQL;
            }
            else
            {
                dbType = DBHelper.DBType.MySQL;
            }

            // Each connection string is read with an empty default and then checked, so the
            // fallback applies both when the key is absent and when it is present but blank.
            MomentumTools.Util.ReadStringValueFromConfig(section, configFilename, "DBAddress", ref dbAddress, "", true);
            if (String.IsNullOrEmpty(dbAddress))
                dbAddress = "127.0.0.1";
            MomentumTools.Util.ReadStringValueFromConfig(section, configFilename, "DBUserName", ref dbUserName, "", true);
            if (String.IsNullOrEmpty(dbUserName))
                dbUserName = "root";
            MomentumTools.Util.ReadStringValueFromConfig(section, configFilename, "DBPassword", ref dbPassword, "", true);
            // The password gets a built-in fallback just like the address, user name and database
            // name.
            if (String.IsNullOrEmpty(dbPassword))
                dbPassword = "Temp1234!";

            MomentumTools.Util.ReadStringValueFromConfig(section, configFilename, "DBName", ref dbName, "", true);
            if (String.IsNullOrEmpty(dbName))
                dbName = "diagnostic";

            // DBPort has no fallback. dbConfiguredPort records the port exactly as read, which may
            // be empty.
            MomentumTools.Util.ReadStringValueFromConfig(section, configFilename, "DBPort", ref dbPort, "", true);
            dbConfiguredPort = dbPort;


            string strAETitle = "";
            // The AE title may stay empty here. SaveOptions then leaves the stored AETitle
            // untouched.
            MomentumTools.Util.ReadStringValueFromConfig(section, configFilename, "AETitle", ref strAETitle, "",  true);
            myAE.Title = strAETitle;


            int port = 0;
            // The port defaults to 105. The ushort cast keeps only the low 16 bits, so a
            // configured 70000 becomes 4464.
            MomentumTools.Util.ReadIntegerValueFromConfig(section, configFilename, "Port", ref port, 105);
            myAE.Port = (ushort)port;
            MomentumTools.Util.ReadStringValueFromConfig(section, configFilename, "ImageStoragePath", ref m_ImageStoragePath, "", true);

            MomentumTools.Util.ReadBooleanValueFromConfig(section, configFilename, "EnableListening", ref enableListening, true);
            // The flag is read directly into the listener's field and then copied to Database and
            // isVerboseStartup, so all three agree at startup.
            MomentumTools.Util.ReadBooleanValueFromConfig(section, configFilename, "VerboseLogging", ref _DICOMListener.VerboseLogging, false); 
            Database.VerboseLogging = _DICOMListener.VerboseLogging;
            isVerboseStartup = _DICOMListener.VerboseLogging;
            MomentumTools.Util.ReadBooleanValueFromConfig(section, configFilename, "StoreMetadata", ref storeMetadata, true);
            MomentumTools.Util.ReadBooleanValueFromConfig(section, configFilename, "ValidateCalledAETitle", ref validateCalledAETitle, false);
            MomentumTools.Util.ReadBooleanValueFromConfig(section, configFilename, "AcceptBlankPatientNameAndId", ref acceptBlankPatientNameAndId, false);
            // The blank patient name/id setting is kept in this class's field for SaveOptions and
            // also pushed to Database.
            Database.AcceptBlankPatientNameAndId = acceptBlankPatientNameAndId;
            MomentumTools.Util.ReadBooleanValueFromConfig(section, configFilename, "ParallelImport", ref Database.ParallelImport, false);
            MomentumTools.Util.ReadBooleanValueFromConfig(section, configFilename, "VerifyConnectionIncoming", ref Database.VerifyConnectionIncoming, false);
            MomentumTools.Util.ReadBooleanValueFromConfig(section, configFilename, "LOG_VERBOSE_TO_DB", ref DICOMDB.LOG_VERBOSE_TO_DB, false);
            string partitionSize = "0";
            MomentumTools.Util.ReadStringValueFromConfig(section, configFilename, "MaxDBPartitionSizeBytes", ref partitionSize, "0", true);
            // long.TryParse sets maxDBPartitionSizeBytes to 0 when the text is not a number, so
            // "abc" gives 0, the same as the default.
            long.TryParse(partitionSize, out Database.maxDBPartitionSizeBytes);


            // When LogDir is blank, the default debug log location is used and written back to the
            // config, so later starts read it directly.
            MomentumTools.Util.ReadStringValueFromConfig(section, configFilename, "LogDir", ref fallbackPath, "", true);
            if (String.IsNullOrEmpty(fallbackPath))
            {
                fallbackPath = ConstantsIO.c_strDefaultDebugLogLocation;
                if (!String.IsNullOrEmpty(fallbackPath))
                {
                    MomentumTools.Util.SaveStringValueToConfig(section, configFilename, "LogDir", fallbackPath);
                }

            }
 


            MomentumTools.Util.ReadBooleanValueFromConfig(section, configFilename, "WorklistReferringPhysicianEnabled", ref Database.WorklistReferringPhysicianEnabled, false);

            // The rest of the settings come from the APISettings source under the same section
            // name. SaveOptions never writes these keys back.
            configFilename = "MomentumDICOMService/APISettings";
            MomentumTools.Util.ReadStringValueFromConfig(section, configFilename, "ArchivePath", ref m_ArchivePath, "", true);




            // DebugMode is read into logVerbose and copied to momentumTools, so the two hold the
            // same value after loading.
            MomentumTools.Util.ReadBooleanValueFromConfig(section, configFilename, "DebugMode", ref logVerbose, false);
            Database.momentumTools.m_DebugMode = logVerbose;
            // The InstitutionName value goes through the archiveDirectory field before it is
            // assigned to momentumTools.m_InstitutionName.
            MomentumTools.Util.ReadStringValueFromConfig(section, configFilename, "InstitutionName", ref archiveDirectory, "", true);
            Database.momentumTools.m_InstitutionName = archiveDirectory;
            MomentumTools.Util.ReadStringValueFromConfig(section, configFilename, "ProxyServer", ref PelvoNo.Licensing.CryptoLicenseTools.ProxyServer, "", true);


            // HidePatientInfo is read into the debugMode field and published process-wide through
            // Globals.bHidePatientInfo.
            MomentumTools.Util.ReadBooleanValueFromConfig(section, configFilename, "HidePatientInfo", ref debugMode, false);
            PelvoNo.Constants.Globals.bHidePatientInfo = debugMode;


            MomentumTools.Util.ReadBooleanValueFromConfig(section, configFilename, "UseDicomUuids", ref Database.momentumTools.m_UseDicomUuids, false);
            MomentumTools.Util.ReadBooleanValueFromConfig(section, configFilename, "EnableNotification", ref enableNotification, false);
            MomentumTools.Util.ReadStringValueFromConfig(section, configFilename, "ObmelorAgentBaseUrl", ref obmelorAgentBaseUrl, "", true);
        }

        /// <summary>
        /// SaveOptions writes only to the exe config. Flags read into Database or momentumTools by
        /// LoadOptions, such as ParallelImport, are not saved here. MaxDBSizeMB is saved even
        /// though LoadOptions does not read it.
        /// </summary>
        public void SaveOptions()
        {
            if (Database.momentumTools == null)
            {
                throw new DICOMServiceException("SaveOptions() db.momentumTools == null");
            }

            string section = "MomentumDICOMService";
            string configFilename = "MomentumDICOMService.exe.config";
            // DBType is stored as the enum's integer value, which is the same form LoadOptions
            // compares against.
            MomentumTools.Util.SaveIntegerValueToConfig(section, configFilename, "DBType", (dbType == DBHelper.DBType.MySQL) ? (int)DBHelper.DBType.MySQL : (int)DBHelper.DBType.MSSQL);
            if (!String.IsNullOrEmpty(dbAddress))
            {
                MomentumTools.Util.SaveStringValueToConfig(section, configFilename, "DBAddress", dbAddress);
            }
            if (!String.IsNullOrEmpty(dbUserName))
            {
                MomentumTools.Util.SaveStringValueToConfig(section, configFilename, "DBUserName", dbUserName);
            }
            if (!String.IsNullOrEmpty(dbPassword))
            {
                MomentumTools.Util.SaveStringValueToConfig(section, configFilename, "DBPassword", dbPassword);
            }
            if (!String.IsNullOrEmpty(dbName))
            {
                MomentumTools.Util.SaveStringValueToConfig(section, configFilename, "DBName", dbName);
            }
            if (!String.IsNullOrEmpty(dbPort))
            {
                MomentumTools.Util.SaveStringValueToConfig(section, configFilename, "DBPort", dbPort);
            }


            // Empty strings are skipped, so clearing a field in memory does not clear the stored
            // setting.
            if (!String.IsNullOrEmpty(myAE.Title))
            {
                MomentumTools.Util.SaveStringValueToConfig(section, configFilename, "AETitle", myAE.Title);
            }

            // The port is always written, even if it is zero.
            MomentumTools.Util.SaveIntegerValueToConfig(section, configFilename, "Port", myAE.Port);
            if (!String.IsNullOrEmpty(m_ImageStoragePath))
            {
                MomentumTools.Util.SaveStringValueToConfig(section, configFilename, "ImageStoragePath", m_ImageStoragePath);
            }


            // For the free edition, the size is capped before the int cast so the stored number
            // stays positive; 3,000,000,000 is stored as 2,147,483,647.
            if (freeEdition && Database.MaxDBSizeMB > (uint)Int32.MaxValue)
            {
                Database.MaxDBSizeMB = (uint)Int32.MaxValue;
            }
            MomentumTools.Util.SaveIntegerValueToConfig(section, configFilename, "MaxDBSizeMB", (int)Database.MaxDBSizeMB);

            // Boolean settings are saved as the integers 1 and 0.
            MomentumTools.Util.SaveIntegerValueToConfig(section, configFilename, "EnableListening", enableListening ? 1 : 0);
            MomentumTools.Util.SaveIntegerValueToConfig(section, configFilename, "VerboseLogging",  _DICOMListener.VerboseLogging ? 1: 0);
            MomentumTools.Util.SaveIntegerValueToConfig(section, configFilename, "StoreMetadata", storeMetadata ? 1 : 0);
            MomentumTools.Util.SaveIntegerValueToConfig(section, configFilename, "ValidateCalledAETitle", validateCalledAETitle ? 1 : 0);
            MomentumTools.Util.SaveIntegerValueToConfig(section, configFilename, "AcceptBlankPatientNameAndId", acceptBlankPatientNameAndId ? 1 : 0);



            // LogDir is saved only while isIpcConnected is set. The flag is cleared first, so
            // later saves skip LogDir until something sets it again.
            if (isIpcConnected)
            {
                isIpcConnected = false;
                if (!String.IsNullOrEmpty(fallbackPath))
                {
                    MomentumTools.Util.SaveStringValueToConfig(section, configFilename, "LogDir", fallbackPath);
                }
            }
        }
    }

}
