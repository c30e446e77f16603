/*
 * Makes sure the log buffer and backlog tables for DICOM, service and HL7 entries exist, plus a
 * status display table, and then releases rows left marked as being transferred. The work is one
 * pass through the partial DBUtils class: it opens the shared DBHelper connection, asks VendorDB
 * for each table's version, and sends DDL or DML through ExecuteSql and ExecuteScalar. Each of the
 * three out flags reports, for its log kind, that a table was rebuilt or that stuck rows were
 * found, so the caller can act on that kind. The first failing statement or incomplete table stops
 * the pass, and the finally block still disconnects the helper when it has to.
 */
using System;
using System.Linq;
using System.Text;
using PelvoNo.Logging;
using PelvoNo.Utils;

namespace PelvoNo.Database
{
    public partial class DBUtils
    {
        /// <summary>
        /// Returns true only when every table check, creation and release step succeeds. It returns
        /// false when a statement fails, when any table reports VendorDB.INCOMPLETE_TABLE, or when
        /// an exception is thrown. Tables are handled in a fixed order: DICOM buffer, DICOM
        /// backlog, service buffer, service backlog, HL7 buffer, HL7 backlog, then the status
        /// table. An early stop skips everything later in that order, and flags already set to true
        /// stay set.
        /// </summary>
        public bool InitLogBufferTables(out bool bDICOMNeededInit, out bool bServiceNeededInit, out bool bHL7NeededInit)
        {
            // Only the catch block changes this value. Every other failure leaves the method
            // through a direct return false.
            bool returnValue = true;

            // Reused for each table lookup in turn, so it only ever holds the result for the table
            // checked last.
            int currentVersion = -1;

            // All three out parameters must be assigned before any return. Setting them here means
            // each early return reports false for any log kind not yet reached.
            bDICOMNeededInit = false;
            bServiceNeededInit = false;
            bHL7NeededInit = false;

            try
            {
                // The local copy is what the finally block disconnects, so the helper that was
                // opened is the one that is closed.
                DBHelper dbh = dbHelper;
                bool bMustBeDisposed = false;

                try
                {
                    // EnsureOpen decides through the ref flag whether this method must disconnect
                    // afterwards. It runs inside the inner try, so the finally block covers it.
                    EnsureOpen(dbh, ref bMustBeDisposed);

                    //Check to see DICOM buffer is there
                    currentVersion = VendorDB.GetBufferTableVersion(this, VendorDB.DICOM_LOG_BUFFER_TABLE_NAME);
                    // A version of 0 makes the table be rebuilt. The DROP comes first, so any rows
                    // already in the table are discarded.
                    if (currentVersion == 0)
                    {
                        // The DROP and CREATE statements go out as one SQL string. Both have to
                        // succeed together for ExecuteSql to report true.
                        StringBuilder sqlTrans = new System.Text.StringBuilder();
                        sqlTrans.Append("DROP TABLE IF EXISTS `dicom_log_buffer`;");
                        sqlTrans.Append("CREATE TABLE `dicom_log_buffer` (");
                        sqlTrans.Append("  `iddicom_log_buffer` INT(8) NOT NULL AUTO_INCREMENT,");
                        sqlTrans.Append("  `machine` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `catergory` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `subcat` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `owner` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `media` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `timestamp` TIMESTAMP NULL,");
                        sqlTrans.Append("  `description` VARCHAR(60) NULL,");
                        sqlTrans.Append("  `extended` VARCHAR(500) NULL,");
                        sqlTrans.Append("  `study_date` DATE NULL,");
                        sqlTrans.Append("  `accession_number` VARCHAR(45) NULL,");
                        // The DICOM tables allow 300 characters for mrn, while the HL7 tables
                        // allow 45, so a width change has to be made in each CREATE separately.
                        sqlTrans.Append("  `mrn` VARCHAR(300) NULL,");
                        sqlTrans.Append("  `state` VARCHAR(20) NOT NULL,");
                        sqlTrans.Append("  `last_written` TIMESTAMP NOT NULL,");
                        // Holds the text 'true' or 'false'. The release step below queries for
                        // these values, and 'false' is exactly five characters, the full column
                        // width.
                        sqlTrans.Append("  `transferring` VARCHAR(5) NOT NULL,");
                        sqlTrans.Append("  PRIMARY KEY(`iddicom_log_buffer`));");

                        // A failed create returns false at once. The finally block still runs, so
                        // the connection is released.
                        if (!ExecuteSql(sqlTrans.ToString()))
                        {
                            return false;
                        }
                        // Tells the caller that this log kind now starts from an empty table.
                        bDICOMNeededInit = true;
                    }
                    else if (currentVersion == VendorDB.INCOMPLETE_TABLE)
                    {
                        // An incomplete table stops the whole method here. The later kinds and the
                        // status table are not touched.
                        return false;
                    }

                    //Check to see DICOM backlog is there
                    currentVersion = VendorDB.GetBufferTableVersion(this, "dicom_log_backlog");
                    // The backlog uses the same column layout as the DICOM buffer under its own id
                    // column. It is looked up by literal name, not through a VendorDB constant.
                    if (currentVersion == 0)
                    {
                        StringBuilder sqlTrans = new System.Text.StringBuilder();
                        sqlTrans.Append("DROP TABLE IF EXISTS `dicom_log_backlog`;");
                        sqlTrans.Append("CREATE TABLE `dicom_log_backlog` (");
                        sqlTrans.Append("  `iddicom_log_backlog` INT(8) NOT NULL AUTO_INCREMENT,");
                        sqlTrans.Append("  `machine` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `catergory` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `subcat` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `owner` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `media` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `timestamp` TIMESTAMP NULL,");
                        sqlTrans.Append("  `description` VARCHAR(60) NULL,");
                        sqlTrans.Append("  `extended` VARCHAR(500) NULL,");
                        sqlTrans.Append("  `study_date` DATE NULL,");
                        sqlTrans.Append("  `accession_number` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `mrn` VARCHAR(300) NULL,");
                        sqlTrans.Append("  `state` VARCHAR(20) NOT NULL,");
                        sqlTrans.Append("  `last_written` TIMESTAMP NOT NULL,");
                        sqlTrans.Append("  `transferring` VARCHAR(5) NOT NULL,");
                        sqlTrans.Append("  PRIMARY KEY(`iddicom_log_backlog`));");

                        if (!ExecuteSql(sqlTrans.ToString()))
                        {
                            return false;
                        }
                        // This shares the DICOM flag with the buffer, so the caller can't tell
                        // which of the two tables was rebuilt.
                        bDICOMNeededInit = true;
                    }
                    else if (currentVersion == VendorDB.INCOMPLETE_TABLE)
                    {
                        return false;
                    }

                    //Check to see Service buffer is there
                    currentVersion = VendorDB.GetBufferTableVersion(this, VendorDB.SERVICE_LOG_BUFFER_TABLE_NAME);
                    // The service tables use the same layout as the DICOM tables but have no
                    // study_date, accession_number or mrn columns.
                    if (currentVersion == 0)
                    {
                        StringBuilder sqlTrans = new System.Text.StringBuilder();
                        sqlTrans.Append("DROP TABLE IF EXISTS `service_log_buffer`;");
                        sqlTrans.Append("CREATE TABLE `service_log_buffer` (");
                        sqlTrans.Append("  `idservice_log_buffer` INT(8) NOT NULL AUTO_INCREMENT,");
                        sqlTrans.Append("  `machine` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `catergory` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `subcat` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `owner` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `media` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `timestamp` TIMESTAMP NULL,");
                        sqlTrans.Append("  `description` VARCHAR(60) NULL,");
                        sqlTrans.Append("  `extended` VARCHAR(500) NULL,");
                        sqlTrans.Append("  `state` VARCHAR(20) NOT NULL,");
                        sqlTrans.Append("  `last_written` TIMESTAMP NOT NULL,");
                        sqlTrans.Append("  `transferring` VARCHAR(5) NOT NULL,");
                        sqlTrans.Append("  PRIMARY KEY(`idservice_log_buffer`));");

                        if (!ExecuteSql(sqlTrans.ToString()))
                        {
                            return false;
                        }
                        // Set whenever either service table is rebuilt.
                        bServiceNeededInit = true;
                    }
                    else if (currentVersion == VendorDB.INCOMPLETE_TABLE)
                    {
                        return false;
                    }

                    //Check to see Service backlog is there
                    currentVersion = VendorDB.GetBufferTableVersion(this, "service_log_backlog");
                    // Same as the service buffer: it is dropped and rebuilt only when its version
                    // lookup returns 0.
                    if (currentVersion == 0)
                    {
                        StringBuilder sqlTrans = new System.Text.StringBuilder();
                        sqlTrans.Append("DROP TABLE IF EXISTS `service_log_backlog`;");
                        sqlTrans.Append("CREATE TABLE `service_log_backlog` (");
                        sqlTrans.Append("  `idservice_log_backlog` INT(8) NOT NULL AUTO_INCREMENT,");
                        sqlTrans.Append("  `machine` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `catergory` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `subcat` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `owner` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `media` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `timestamp` TIMESTAMP NULL,");
                        sqlTrans.Append("  `description` VARCHAR(60) NULL,");
                        sqlTrans.Append("  `extended` VARCHAR(500) NULL,");
                        sqlTrans.Append("  `state` VARCHAR(20) NOT NULL,");
                        sqlTrans.Append("  `last_written` TIMESTAMP NOT NULL,");
                        sqlTrans.Append("  `transferring` VARCHAR(5) NOT NULL,");
                        sqlTrans.Append("  PRIMARY KEY(`idservice_log_backlog`));");

                        if (!ExecuteSql(sqlTrans.ToString()))
                        {
                            return false;
                        }
                        bServiceNeededInit = true;
                    }
                    else if (currentVersion == VendorDB.INCOMPLETE_TABLE)
                    {
                        return false;
                    }

                    //Check to see HL7 buffer is there
                    currentVersion = VendorDB.GetBufferTableVersion(this, VendorDB.HL7_LOG_BUFFER_TABLE_NAME);
                    // The HL7 tables keep the DICOM study columns, but mrn is limited to 45
                    // characters.
                    if (currentVersion == 0)
                    {
                        StringBuilder sqlTrans = new System.Text.StringBuilder();
                        sqlTrans.Append("DROP TABLE IF EXISTS `hl7_log_buffer`;");
                        sqlTrans.Append("CREATE TABLE `hl7_log_buffer` (");
                        sqlTrans.Append("  `idhl7_log_buffer` INT(8) NOT NULL AUTO_INCREMENT,");
                        sqlTrans.Append("  `machine` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `catergory` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `subcat` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `owner` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `media` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `timestamp` TIMESTAMP NULL,");
                        sqlTrans.Append("  `description` VARCHAR(60) NULL,");
                        sqlTrans.Append("  `extended` VARCHAR(500) NULL,");
                        sqlTrans.Append("  `study_date` DATE NULL,");
                        sqlTrans.Append("  `accession_number` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `mrn` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `state` VARCHAR(20) NOT NULL,");
                        sqlTrans.Append("  `last_written` TIMESTAMP NOT NULL,");
                        sqlTrans.Append("  `transferring` VARCHAR(5) NOT NULL,");
                        sqlTrans.Append("  PRIMARY KEY(`idhl7_log_buffer`));");

                        if (!ExecuteSql(sqlTrans.ToString()))
                        {
                            return false;
                        }
                        // HL7 buffer and backlog both report through this one flag.
                        bHL7NeededInit = true;
                    }
                    else if (currentVersion == VendorDB.INCOMPLETE_TABLE)
                    {
                        return false;
                    }

                    //Check to see HL7 backlog is there
                    currentVersion = VendorDB.GetBufferTableVersion(this, "hl7_log_backlog");
                    // This is the last versioned table. If it is incomplete, the method returns
                    // before the status table or the transfer release runs.
                    if (currentVersion == 0)
                    {
                        StringBuilder sqlTrans = new System.Text.StringBuilder();
                        sqlTrans.Append("DROP TABLE IF EXISTS `hl7_log_backlog`;");
                        sqlTrans.Append("CREATE TABLE `hl7_log_backlog` (");
                        sqlTrans.Append("  `idhl7_log_backlog` INT(8) NOT NULL AUTO_INCREMENT,");
                        sqlTrans.Append("  `machine` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `catergory` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `subcat` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `owner` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `media` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `timestamp` TIMESTAMP NULL,");
                        sqlTrans.Append("  `description` VARCHAR(60) NULL,");
                        sqlTrans.Append("  `extended` VARCHAR(500) NULL,");
                        sqlTrans.Append("  `study_date` DATE NULL,");
                        sqlTrans.Append("  `accession_number` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `mrn` VARCHAR(45) NULL,");
                        sqlTrans.Append("  `state` VARCHAR(20) NOT NULL,");
                        sqlTrans.Append("  `last_written` TIMESTAMP NOT NULL,");
                        sqlTrans.Append("  `transferring` VARCHAR(5) NOT NULL,");
                        sqlTrans.Append("  PRIMARY KEY(`idhl7_log_backlog`));");

                        if (!ExecuteSql(sqlTrans.ToString()))
                        {
                            return false;
                        }
                        // Set when the HL7 backlog had to be rebuilt.
                        bHL7NeededInit = true;
                    }
                    else if (currentVersion == VendorDB.INCOMPLETE_TABLE)
                    {
                        return false;
                    }


                    //Now do the status messages
                    StringBuilder sb = new StringBuilder();
                    // IF NOT EXISTS keeps an existing status table exactly as it is. Column
                    // changes made in this statement only reach databases where the table is still
                    // missing.
                    sb.Append("CREATE TABLE IF NOT EXISTS `");
                    sb.Append(VendorDB.STATUS_DISPLAY_TABLE_NAME);
                    sb.Append("` ( ");
                    sb.Append("`idstatus_display` INT UNSIGNED NOT NULL AUTO_INCREMENT, ");
                    sb.Append("`machine` VARCHAR(45) NULL, ");
                    sb.Append("`type` VARCHAR(45) NOT NULL, ");
                    sb.Append("`title` VARCHAR(80) NULL, ");
                    sb.Append("`subtitle` VARCHAR(120) NULL, ");
                    sb.Append("`body` VARCHAR(800) NULL, ");
                    sb.Append("`link` VARCHAR(200) NULL, ");
                    sb.Append("`created` TIMESTAMP NULL, ");
                    sb.Append("PRIMARY KEY(`idstatus_display`), ");
                    // The unique index on title makes inserting a second row with a title already
                    // present fail at the database.
                    sb.Append("UNIQUE INDEX `title_UNIQUE` (`title` ASC))");

                    // A failure here returns false before any transferring rows are released.
                    if (!ExecuteSql(sb.ToString()))
                    {
                        return false;
                    }

                    //Release entries left in the middle of a transfer
                    if (VendorDB.GetBufferTableVersion(this, VendorDB.DICOM_LOG_BUFFER_TABLE_NAME) > 0)
                    {
                        // The release runs only when both the DICOM buffer and the DICOM backlog
                        // report a version above 0. The versions are read again here, so tables
                        // created just above are included.
                        if (VendorDB.GetBufferTableVersion(this, "dicom_log_backlog") > 0)
                        {
                            // This counts the rows still marked as in transfer. For example, if
                            // three buffer rows have transferring = 'true', the count is 3.
                            int dicomPending = Convert.ToInt32(ExecuteScalar("SELECT COUNT(*) FROM `dicom_log_buffer` WHERE `transferring` = 'true';"));
                            // Any nonzero count marks this log kind for the caller, whether or not
                            // a table was rebuilt.
                            if (dicomPending != 0)
                            {
                                // Set before the UPDATE, so the flag stays true even if the reset
                                // below fails and the method returns false.
                                bDICOMNeededInit = true;
                                if (dicomPending > 0)
                                {
                                    // Resets every marked row in one statement. In the example
                                    // above, all three rows change to 'false' and can be picked up
                                    // again.
                                    if (!ExecuteSql("UPDATE `dicom_log_buffer` SET `transferring` = 'false' WHERE `transferring` = 'true';"))
                                    {
                                        return false;
                                    }
                                }
                            }
                            // The backlog is checked on its own, after the buffer, and the same
                            // flag is reused for it.
                            dicomPending = Convert.ToInt32(ExecuteScalar("SELECT COUNT(*) FROM `dicom_log_backlog` WHERE `transferring` = 'true';"));
                            if (dicomPending != 0)
                            {
                                bDICOMNeededInit = true;
                                if (dicomPending > 0)
                                {
                                    if (!ExecuteSql("UPDATE `dicom_log_backlog` SET `transferring` = 'false' WHERE `transferring` = 'true';"))
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }

                    // Same release for the service tables. It runs only when both service tables
                    // report a version above 0.
                    if (VendorDB.GetBufferTableVersion(this, VendorDB.SERVICE_LOG_BUFFER_TABLE_NAME) > 0)
                    {
                        if (VendorDB.GetBufferTableVersion(this, "service_log_backlog") > 0)
                        {
                            // Counts service buffer rows left with transferring = 'true'.
                            int servicePending = Convert.ToInt32(ExecuteScalar("SELECT COUNT(*) FROM `service_log_buffer` WHERE `transferring` = 'true';"));
                            if (servicePending != 0)
                            {
                                bServiceNeededInit = true;
                                if (servicePending > 0)
                                {
                                    if (!ExecuteSql("UPDATE `service_log_buffer` SET `transferring` = 'false' WHERE `transferring` = 'true';"))
                                    {
                                        return false;
                                    }
                                }
                            }
                            // The service backlog is counted and reset separately from the buffer,
                            // even if the buffer had no marked rows.
                            servicePending = Convert.ToInt32(ExecuteScalar("SELECT COUNT(*) FROM `service_log_backlog` WHERE `transferring` = 'true';"));
                            if (servicePending != 0)
                            {
                                bServiceNeededInit = true;
                                if (servicePending > 0)
                                {
                                    if (!ExecuteSql("UPDATE `service_log_backlog` SET `transferring` = 'false' WHERE `transferring` = 'true';"))
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }

                    // Both HL7 version checks sit in one condition. The && stops before the
                    // backlog lookup when the buffer version is not above 0.
                    if (VendorDB.GetBufferTableVersion(this, VendorDB.HL7_LOG_BUFFER_TABLE_NAME) > 0 && VendorDB.GetBufferTableVersion(this, "hl7_log_backlog") > 0)
                    {
                        // Counts HL7 buffer rows left in transfer. A count of 0 leaves the flag as
                        // the table checks set it.
                        int hl7Pending = Convert.ToInt32(ExecuteScalar("SELECT COUNT(*) FROM `hl7_log_buffer` WHERE `transferring` = 'true';"));
                        if (hl7Pending != 0)
                        {
                            bHL7NeededInit = true;
                            if (hl7Pending > 0)
                            {
                                if (!ExecuteSql("UPDATE `hl7_log_buffer` SET `transferring` = 'false' WHERE `transferring` = 'true';"))
                                {
                                    return false;
                                }
                            }
                        }
                        // The HL7 backlog is the last step. If it succeeds, the try ends and the
                        // method returns true.
                        hl7Pending = Convert.ToInt32(ExecuteScalar("SELECT COUNT(*) FROM `hl7_log_backlog` WHERE `transferring` = 'true';"));
                        if (hl7Pending != 0)
                        {
                            bHL7NeededInit = true;
                            if (hl7Pending > 0)
                            {
                                if (!ExecuteSql("UPDATE `hl7_log_backlog` SET `transferring` = 'false' WHERE `transferring` = 'true';"))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    //this should always happen even if exception thrown
                    if (bMustBeDisposed)
                    {
                        // Runs on every exit from the try: normal completion, each return false,
                        // or an exception. It disconnects only when EnsureOpen asked for that.
                        dbh.Disconnect();
                    }


                }
            }

            catch (Exception ex)
            {
                // Any exception from the table checks, SQL calls or count conversions ends up here
                // and turns into a false result, not a thrown error.
                returnValue = false;

                string msg = ex.Message;

                // Only one inner level is added. For example, an outer message "A" with an inner
                // message "B" becomes "A > B".
                if (ex.InnerException != null)
                {
                    msg = msg + " > " + ex.InnerException.Message;
                }

                // The method name is put into the text so that the log entry shows where the
                // failure came from.
                string shortmsg = string.Format("DBUtils:InitLogBufferTables exception ({0})", msg);

                // The same text is passed as both message arguments, together with the exception,
                // at LogLevel.Warning.
                Log.Error(LogLevel.Warning, shortmsg, shortmsg, ex);
            }

            // True unless the catch block ran; all other failure paths have already returned
            // false.
            return returnValue;
        }
    }
}
