/*
 * Loads one study and its patient into a PatientStudyData by running three parameterised MySQL
 * queries in a fixed order on one connection. The first reads the study row from the PACS table by
 * IntStuID, the second reads the patient row by the IntPatID taken from that study row, and the
 * third reads the distinct series IDs for the study. Each step fills typed members on the result
 * and copies them as strings into its Fields dictionary under the export column names, with dates
 * and times reformatted for export. A query or read failure is logged and ends the method with
 * false, and the archive flag switches all three tables to their archive counterparts.
 */
using PelvoNo.Constants;
using PelvoNo.Logging;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Management;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Windows.Forms;
using System.Xml.Schema;
using Microsoft.Win32;
using System.Xml.Xsl;
using System.Drawing.Imaging;
using System.Linq;
using System.Dynamic;


namespace PelvoNo
{
    public partial class MomentumTools
    {
        /// <summary>
        /// Fill the patient study data for a given IntStuID
        /// </summary>
        /// <param name="PS">PatientStudyData to hold the result</param>
        /// <param name="strIntStuID">IntStuID whose data should be loaded</param>
        /// <param name="bViewingArchive">True if the archive tables should be used rather than the live ones</param>
        /// <returns>True if success, false otherwise (see Globals.strLastErrorTitle / Globals.strLastErrorMessage)</returns>
        public bool FillPatientStudyData(ref PatientStudyData PS, string strIntStuID, out bool bDataMissing, bool bViewingArchive = false)
        {
            // Both flags start in a known state so that every early return leaves them defined.
            // bDataMissing is raised later only when a row is absent or a date or time value is
            // empty or unparsable, while bSuccess records whether a step failed.
            bDataMissing = false;
            bool bSuccess = true;
            // The database caption is resolved once and prefixed to every log message below and to
            // the exception text thrown for an empty ID.
            string strCaption = PelvoNo.Constants.Globals.GetStringForDisplay(ResourceStrings.strIDErrorCaption_DB);
            // A null or empty ID is rejected by throwing, not by returning false. This happens
            // before the connection is requested and outside the try block, so the exception
            // reaches the caller directly.
            if (string.IsNullOrEmpty(strIntStuID))
            {
                throw new Exception(strCaption + PelvoNo.Constants.Globals.GetStringForDisplay(ResourceStrings.strIDErrorMessageFillPatientStudyNullOrEmptyID));
            }

            string strLogMessage;

            // The connection is obtained before the try so that the finally block can dispose it.
            // A null result is handled inside the try.
            MySqlConnection dbConnection = m_DBUtils.GetMySqlConnection(false);
            
            try
            {
                // This is the only failure path that sets Globals.strLastErrorTitle and
                // strLastErrorMessage; the query and read failures further down only write to the
                // log.
                if (dbConnection == null)
                {
                    PelvoNo.Constants.Globals.strLastErrorTitle = strCaption;
                    PelvoNo.Constants.Globals.strLastErrorMessage = PelvoNo.Constants.Globals.GetStringForDisplay(ResourceStrings.strIDErrorMessageFillPatientStudyDatabaseNotInitialized);
                    return false;
                }

                //Clear out any previous values in the fields dictionary
                if (PS.Fields != null)
                {
                    // Clearing matters because most columns below are stored with Fields.Add,
                    // which throws on a key that is already present. Entries left over from a
                    // previous call would make those Adds fail, and the load would end with false.
                    PS.Fields.Clear();
                }
                else
                {
                    PS.Fields = new Dictionary<string, object>();
                }   

                // dsReader and mrag are reused by all three queries. mrag receives the row count
                // returned by MySqlDataAdapter.Fill and starts at -1, so it counts as no rows
                // unless Fill completes.
                DataSet dsReader = new DataSet();
                int mrag = -1;
                string strValueToInsert;
                // All three table names switch together on bViewingArchive, so a single call never
                // mixes live and archive tables.
                string PatientsTableToUse = bViewingArchive ? Constants.Tables.ArchivePatients : Constants.Tables.Patients;
                string PacsTableToUse = bViewingArchive ? Constants.Tables.ArchivePacs : Constants.Tables.Pacs;
                string SeriesTableToUse = bViewingArchive ? Constants.Tables.ArchiveSeries : Constants.Tables.Series;
                // Table and column names are formatted into the SQL text, while the ID itself is
                // bound as the @IntStuID parameter. strFilter is kept so that the failure logs
                // below can include the query text.
                string strFilter = string.Format("SELECT * FROM {0} WHERE {1}=@IntStuID", PacsTableToUse, Constants.ColumnNames.Pacs.IntStuID);
                try
                {
                    using (MySqlCommand MyCommand = new MySqlCommand(strFilter, dbConnection))
                    {
                        MyCommand.Parameters.AddWithValue("@IntStuID", strIntStuID);
                        using (MySqlDataAdapter MyAdapter = new MySqlDataAdapter(MyCommand))
                        {
                            mrag = MyAdapter.Fill(dsReader);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed query is logged with the caption, a message, the SQL text, a
                    // leave-program notice and the exception details, concatenated in that order.
                    // The method then returns false at the check that follows.
                    bSuccess = false;
                    string[] formatArgs = new string[]
                    {
                        strCaption,
                        PelvoNo.Constants.Globals.GetStringForDisplay(ResourceStrings.strIDErrorMessageFillPatientStudy),
                        strFilter,
                        PelvoNo.Constants.Globals.GetStringForDisplay(ResourceStrings.strIDErrorMessageLeaveProgramToContinue),
                        StringHelpers.GetExceptionDetailsString(ex)
                    };
                    strLogMessage = string.Concat(formatArgs);
                    PelvoNo.Logging.Common.Log(LogLevel.Error, strLogMessage, strLogMessage, ex);
                }
                if (!bSuccess)
                {
                    return false;
                }
                // Zero rows means no study matches the ID. This is logged and flagged as missing
                // data, and the false bSuccess makes the check after the else branch return before
                // the patient query runs.
                if (mrag < 1)
                {
                    bSuccess = false;
                    bDataMissing = true;
                    strLogMessage = string.Concat(strCaption, PelvoNo.Constants.Globals.GetStringForDisplay(ResourceStrings.strIDCaption_RowsFilled0), strFilter);
                    PelvoNo.Logging.Common.Log(LogLevel.Error, strLogMessage, strLogMessage, string.Empty);
                }
                else
                {
                    
                    try
                    {
                        // Only the first row is read; any further rows with the same IntStuID are
                        // ignored.
                        DataRow drInfo = dsReader.Tables[0].Rows[0];

                        //Patient Info
                        PS.IntPatID = CryptUtils.GetInt(drInfo.GetString("IntPatID"));
                        // The stored IntStuID is converted from the caller's string rather than
                        // read from the row. The IntPatID assigned just above is the key the
                        // patient query uses later, so that query depends on this row.
                        PS.IntStuID = CryptUtils.GetInt(strIntStuID);
                        PS.Modality = WebDViewerUtils.GetString(drInfo.GetString("Modality"));

                        //StudyDate
                        string strPID = WebDViewerUtils.GetString(drInfo.GetString(ExportColName_StudyDate), false);
                        // A value of exactly eight characters is treated as a compact date and
                        // split 4/2/2 with DicomDateSeparator between the parts; for example
                        // "12345678" becomes "1234", "56" and "78" joined by the separator. A
                        // value equal to ZeroPadString counts as no date, and anything else goes
                        // to DateTime.TryParse unchanged.
                        if (strPID.Length == 8)
                        {
                            strValueToInsert = string.Concat(strPID.Substring(0, 4), DicomDateSeparator, strPID.Substring(4, 2), DicomDateSeparator, strPID.Substring(6, 2));
                        }
                        else if (strPID == ZeroPadString)
                        {
                            strValueToInsert = string.Empty;
                        }
                        else
                        {
                            strValueToInsert = strPID;
                        }
                        if (!string.IsNullOrEmpty(strValueToInsert))
                        {
                            // TryParse writes straight into PS.StudyDate. On failure the value is
                            // logged and the export field is removed, but bDataMissing is not set
                            // here, because the fallback column below still gets a chance.
                            if (!DateTime.TryParse(strValueToInsert, out PS.StudyDate))
                            {
                                //If there is not a valid study date, remove the displayed item
                                strLogMessage = string.Concat(strCaption, PelvoNo.Messages.PelvoNoMessagesTable.GetString("FillPatientStudyDataLogMessageBadDateFormat"), strValueToInsert, LogMessageEnd);
                                PelvoNo.Logging.Common.Log(LogLevel.Error, strLogMessage, strLogMessage, string.Empty);
                                PS.StudyDate = DateTime.MinValue;
                                if (PS.Fields.ContainsKey(ExportColName_StudyDate))
                                    PS.Fields.Remove(ExportColName_StudyDate);
                            }
                            else
                            {
                                if (PS.Fields.ContainsKey(ExportColName_StudyDate))
                                {
                                    PS.Fields[ExportColName_StudyDate] = PS.StudyDate.ToString(m_ExportDateFormat);
                                }
                                else
                                {
                                    PS.Fields.Add(ExportColName_StudyDate, PS.StudyDate.ToString(m_ExportDateFormat));
                                }
                            }
                        }
                        else
                        {
                            // An empty primary value leaves no StudyDate entry in Fields, and that
                            // absence is what triggers the fallback lookup next.
                            PS.StudyDate = DateTime.MinValue;
                            if (PS.Fields.ContainsKey(ExportColName_StudyDate))
                                PS.Fields.Remove(ExportColName_StudyDate);
                        }

                        //No usable study date, try the fallback column
                        if (!PS.Fields.ContainsKey(ExportColName_StudyDate))
                        {
                            // The presence of the StudyDate key signals that the primary column
                            // produced a valid date. Only when the key is absent is
                            // StudyDateFallbackColumn read and run through the same
                            // eight-character, ZeroPadString and TryParse rules.
                            strPID = WebDViewerUtils.GetString(drInfo.GetString(StudyDateFallbackColumn), false);
                            if (strPID.Length == 8)
                            {
                                strValueToInsert = string.Concat(strPID.Substring(0, 4), DicomDateSeparator, strPID.Substring(4, 2), DicomDateSeparator, strPID.Substring(6, 2));
                            }
                            else if (strPID == ZeroPadString)
                            {
                                strValueToInsert = string.Empty;
                            }
                            else
                            {
                                strValueToInsert = strPID;
                            }
                            if (!string.IsNullOrEmpty(strValueToInsert))
                            {
                                if (!DateTime.TryParse(strValueToInsert, out PS.StudyDate))
                                {
                                    strLogMessage = string.Concat(strCaption, PelvoNo.Messages.PelvoNoMessagesTable.GetString("FillPatientStudyDataLogMessageBadFallbackDateFormat"), strValueToInsert, LogMessageEnd);
                                    PelvoNo.Logging.Common.Log(LogLevel.Error, strLogMessage, strLogMessage, string.Empty);
                                    // Unlike the primary column, a failure here does mark the data
                                    // as missing, since no other source for the study date
                                    // remains.
                                    bDataMissing = true;
                                    PS.StudyDate = DateTime.MinValue;
                                    if (PS.Fields.ContainsKey(ExportColName_StudyDate))
                                        PS.Fields.Remove(ExportColName_StudyDate);
                                }
                                else
                                {
                                    if (PS.Fields.ContainsKey(ExportColName_StudyDate))
                                    {
                                        PS.Fields[ExportColName_StudyDate] = PS.StudyDate.ToString(m_ExportDateFormat);
                                    }
                                    else
                                    {
                                        PS.Fields.Add(ExportColName_StudyDate, PS.StudyDate.ToString(m_ExportDateFormat));
                                    }
                                }
                            }
                            else
                            {
                                // An empty fallback value also leaves the study without a date. It
                                // is reported only through bDataMissing, with no log entry.
                                bDataMissing = true;
                                PS.StudyDate = DateTime.MinValue;
                                if (PS.Fields.ContainsKey(ExportColName_StudyDate))
                                    PS.Fields.Remove(ExportColName_StudyDate);
                            }
                        }

                        //StudyTime
                        strPID = WebDViewerUtils.GetString(drInfo.GetString("StudyTime"), false);
                        // A five-character numeric time is prefixed with ZeroPadString before the
                        // length check, so a value such as "12345" can reach the six-character
                        // branch and be split 2/2/2 with DicomTimeSeparator. A non-numeric
                        // five-character value keeps its length and is passed to TryParse as it
                        // is.
                        if (strPID.Length == 5)
                        {
                            int intTime;
                            if (int.TryParse(strPID, out intTime))
                            {
                                strPID = ZeroPadString + strPID;
                            }
                        }
                        if (strPID.Length == 6)
                        {
                            strValueToInsert = string.Concat(strPID.Substring(0, 2), DicomTimeSeparator, strPID.Substring(2, 2), DicomTimeSeparator, strPID.Substring(4, 2));
                        }
                        else if (strPID == ZeroPadString)
                        {
                            strValueToInsert = string.Empty;
                        }
                        else
                        {
                            strValueToInsert = strPID;
                        }
                        if (!string.IsNullOrEmpty(strValueToInsert))
                        {
                            // DateTime.TryParse on a time-only string fills the date part with the
                            // current date. PS.StudyDateTime is therefore not the study date
                            // combined with this time, and only its time is written out through
                            // m_ExportTimeFormat.
                            if (!DateTime.TryParse(strValueToInsert, out PS.StudyDateTime))
                            {
                                //If there is not a valid time do not show
                                strLogMessage = string.Concat(strCaption, PelvoNo.Messages.PelvoNoMessagesTable.GetString("FillPatientStudyDataLogMessageBadTimeFormat"), strValueToInsert, LogMessageEnd);
                                PelvoNo.Logging.Common.Log(LogLevel.Error, strLogMessage, strLogMessage, string.Empty);
                                bDataMissing = true;
                                PS.StudyDateTime = DateTime.MinValue;
                                if (PS.Fields.ContainsKey(ExportColName_StudyTime))
                                    PS.Fields.Remove(ExportColName_StudyTime);
                            }
                            else
                            {
                                if (PS.Fields.ContainsKey(ExportColName_StudyTime))
                                {
                                    PS.Fields[ExportColName_StudyTime] = PS.StudyDateTime.ToString(m_ExportTimeFormat);
                                }
                                else
                                {
                                    PS.Fields.Add(ExportColName_StudyTime, PS.StudyDateTime.ToString(m_ExportTimeFormat));
                                }
                            }
                        }
                        else
                        {
                            // There is no fallback column for the time, so an empty value
                            // immediately flags missing data.
                            bDataMissing = true;
                            PS.StudyDateTime = DateTime.MinValue;
                            if (PS.Fields.ContainsKey(ExportColName_StudyTime))
                                PS.Fields.Remove(ExportColName_StudyTime);
                        }

                        PS.StudyID = WebDViewerUtils.GetString(drInfo.GetString("StudyID"));
                        PS.StudyDesc = WebDViewerUtils.GetString(drInfo.GetString("StudyDesc"));
                        PS.AccessionNumber = WebDViewerUtils.GetString(drInfo.GetString("AccessionNumber"));
                        PS.ReferringPhysician = WebDViewerUtils.GetString(drInfo.GetString("REFERPHYSICIAN"));
                        PS.PerformingPhysician = WebDViewerUtils.GetString(drInfo.GetString("PERFORMPHYSICIAN"));
                        PS.DepartmentName = WebDViewerUtils.GetString(drInfo.GetString("DepartmentName"));

                        // These keys are stored with Add rather than the update-or-add pattern
                        // used for dates, which relies on the dictionary having been cleared. A
                        // key already present would throw and be reported as a load failure by the
                        // catch below.
                        PS.Fields.Add(ExportColName_IntStuID, strIntStuID);
                        PS.Fields.Add(ExportColName_Modality, PS.Modality);
                        PS.Fields.Add(ExportColName_StudyID, PS.StudyID);
                        PS.Fields.Add(ExportColName_StudyDesc, PS.StudyDesc);
                        PS.Fields.Add(ExportColName_AccessionNumber, PS.AccessionNumber);
                        PS.Fields.Add(ExportColName_ReferringPhysician, PS.ReferringPhysician);
                        PS.Fields.Add(ExportColName_PerformingPhysician, PS.PerformingPhysician);
                        // IntPatID is exported with the same CryptUtils.GetString conversion that
                        // is used for the patient query parameter below.
                        PS.Fields.Add(ExportColName_IntPatID, CryptUtils.GetString(ref PS.IntPatID));
                        PS.Fields.Add(ExportColName_DepartmentName, PS.DepartmentName);
                    }
                    catch (Exception ex)
                    {
                        // An exception while reading columns or filling Fields is logged and turns
                        // into a false return. Members of PS assigned before the throw keep their
                        // values.
                        bSuccess = false;
                        string[] strMessage = new string[5];
                        strMessage[0] = strCaption;
                        strMessage[1] = PelvoNo.Constants.Globals.GetStringForDisplay(ResourceStrings.strIDErrorMessageLoadPatientStudyData);
                        strMessage[2] = strFilter;
                        strMessage[3] = PelvoNo.Constants.Globals.GetStringForDisplay(ResourceStrings.strIDErrorMessageLeaveProgramToContinue);
                        strMessage[4] = StringHelpers.GetExceptionDetailsString(ex);
                        strLogMessage = string.Concat(strMessage);
                        PelvoNo.Logging.Common.Log(LogLevel.Error, strLogMessage, strLogMessage, ex);
                    }
                }
                if (!bSuccess)
                {
                    return false;
                }
                // The patient query is keyed on the PatUID column with the IntPatID taken from the
                // study row, so it can only run after the study step succeeded.
                strFilter = string.Format("SELECT * FROM {0} WHERE {1}=@IntPatID", PatientsTableToUse, Constants.ColumnNames.Patient.PatUID);
                try
                {
                    // A fresh DataSet is needed because otherwise Fill would load into the DataSet
                    // that still holds the study rows, and Rows[0] below would not be the patient
                    // row. mrag is reset for the same reason.
                    dsReader = new DataSet();
                    mrag = -1;
                    using (MySqlCommand MyCommand1 = new MySqlCommand(strFilter, dbConnection))
                    {
                        MyCommand1.Parameters.AddWithValue("@IntPatID", CryptUtils.GetString(ref PS.IntPatID));
                        using (MySqlDataAdapter MyAdapter1 = new MySqlDataAdapter(MyCommand1))
                        {
                            mrag = MyAdapter1.Fill(dsReader);
                        }
                    }
                }
                catch (Exception ex)
                {
                    bSuccess = false;
                    string[] strMessage = new string[5];
                    strMessage[0] = strCaption;
                    strMessage[1] = PelvoNo.Constants.Globals.GetStringForDisplay(ResourceStrings.strIDErrorMessageFillPatientStudy);
                    strMessage[2] = strFilter;
                    strMessage[3] = PelvoNo.Constants.Globals.GetStringForDisplay(ResourceStrings.strIDErrorMessageLeaveProgramToContinue);
                    strMessage[4] = StringHelpers.GetExceptionDetailsString(ex);
                    strLogMessage = string.Concat(strMessage);
                    PelvoNo.Logging.Common.Log(LogLevel.Error, strLogMessage, strLogMessage, ex);
                }
                if (!bSuccess)
                {
                    return false;
                }
                // A missing patient row is logged with the study ID and the query, separated by
                // LogMessageQuerySeparator. It marks the data as missing and stops the method
                // before the series query.
                if (mrag < 1)
                {
                    bSuccess = false;
                    bDataMissing = true;
                    string[] strMessage = new string[5];
                    strMessage[0] = strCaption;
                    strMessage[1] = PelvoNo.Messages.PelvoNoMessagesTable.GetString("FillPatientStudyDataFillPatientStudyDataLogMessage_ZeroRows");
                    strMessage[2] = strIntStuID;
                    strMessage[3] = LogMessageQuerySeparator;
                    strMessage[4] = strFilter;
                    strLogMessage = string.Concat(strMessage);
                    PelvoNo.Logging.Common.Log(LogLevel.Error, strLogMessage, strLogMessage, string.Empty);
                }
                else
                {
                    try
                    {
                        DataRow drInfo = dsReader.Tables[0].Rows[0];
                        PS.PatientID = WebDViewerUtils.GetString(drInfo.GetString(ConstantsDV.strPatient_PatientID), false);
                        PS.PatientName = WebDViewerUtils.GetString(drInfo.GetString(ConstantsDV.strPatient_PatName), false);


                        //PatientBirthDate
                        DateTime dtPatientBirthDate;
                        string strDateString = WebDViewerUtils.GetString(drInfo.GetString("PatientBirthDate"), false);
                        // The birth date uses the same eight-character split and ZeroPadString
                        // rule as the study date. It parses into a local variable and has no
                        // fallback column, so an empty or unparsable value sets bDataMissing
                        // directly.
                        if (strDateString.Length == 8)
                        {
                            strValueToInsert = string.Concat(strDateString.Substring(0, 4), DicomDateSeparator, strDateString.Substring(4, 2), DicomDateSeparator, strDateString.Substring(6, 2));
                        }
                        else if (strDateString == ZeroPadString)
                        {
                            strValueToInsert = string.Empty;
                        }
                        else
                        {
                            strValueToInsert = strDateString;
                        }
                        if (!string.IsNullOrEmpty(strValueToInsert))
                        {
                            if (!DateTime.TryParse(strValueToInsert, out dtPatientBirthDate))
                            {
                                PS.PatientBirthDate = DateTime.MinValue;
                                strLogMessage = string.Concat(strCaption, PelvoNo.Messages.PelvoNoMessagesTable.GetString("FillPatientStudyDataLogMessageBadDateOfBirthFormat"), strDateString, LogMessageEnd);
                                PelvoNo.Logging.Common.Log(LogLevel.Error, strLogMessage, strLogMessage, string.Empty);
                                bDataMissing = true;
                                PS.PatientBirthDate = DateTime.MinValue;
                                if (PS.Fields.ContainsKey(ExportColName_PatientBirthDate))
                                    PS.Fields.Remove(ExportColName_PatientBirthDate);
                            }
                            else
                            {
                                PS.PatientBirthDate = dtPatientBirthDate;
                                if (PS.Fields.ContainsKey(ExportColName_PatientBirthDate))
                                {
                                    PS.Fields[ExportColName_PatientBirthDate] = dtPatientBirthDate.ToString(m_ExportDateFormat);
                                }
                                else
                                {
                                    PS.Fields.Add(ExportColName_PatientBirthDate, dtPatientBirthDate.ToString(m_ExportDateFormat));
                                }
                            }
                        }
                        else
                        {
                            bDataMissing = true;
                            PS.PatientBirthDate = DateTime.MinValue;
                            if (PS.Fields.ContainsKey(ExportColName_PatientBirthDate))
                                PS.Fields.Remove(ExportColName_PatientBirthDate);
                        }

                        PS.PatientSex = WebDViewerUtils.GetString(drInfo.GetString("PatientSex"), false);

                        // PatientID, name and sex are added even when they are empty, whereas a
                        // birth date entry exists only when it parsed.
                        PS.Fields.Add(ExportColName_PatientID, PS.PatientID);
                        PS.Fields.Add(ExportColName_PatientName, PS.PatientName);
                        PS.Fields.Add(ExportColName_PatientSex, PS.PatientSex);
                    }
                    catch (Exception ex)
                    {
                        // A read failure on the patient row returns false after the study values
                        // have already been stored in PS and Fields.
                        bSuccess = false;
                        string[] strMessage = new string[5];
                        strMessage[0] = strCaption;
                        strMessage[1] = PelvoNo.Constants.Globals.GetStringForDisplay(ResourceStrings.strIDErrorMessageLoadPatientData);
                        strMessage[2] = strFilter;
                        strMessage[3] = PelvoNo.Constants.Globals.GetStringForDisplay(ResourceStrings.strIDErrorMessageLeaveProgramToContinue);
                        strMessage[4] = StringHelpers.GetExceptionDetailsString(ex);
                        strLogMessage = string.Concat(strMessage);
                        PelvoNo.Logging.Common.Log(LogLevel.Error, strLogMessage, strLogMessage, ex);
                    }
                }
                if (!bSuccess)
                {
                    return false;
                }
                //Load series IDs
                strFilter = string.Format("SELECT DISTINCT {0} FROM {1} WHERE {2}=@IntStuID", ConstantsDV.strPacs_StrSeriesID, SeriesTableToUse, Constants.ColumnNames.Pacs.IntStuID);
                // The series query selects DISTINCT series IDs from the series table, keyed by the
                // same IntStuID as the study query, so each series ID appears once.
                try
                {
                    dsReader = new DataSet();
                    mrag = -1;
                    using (MySqlCommand MyCommand2 = new MySqlCommand(strFilter, dbConnection))
                    {
                        MyCommand2.Parameters.AddWithValue("@IntStuID", strIntStuID);
                        using (MySqlDataAdapter MyAdapter2 = new MySqlDataAdapter(MyCommand2))
                        {
                            mrag = MyAdapter2.Fill(dsReader);
                        }
                    }
                }
                catch (Exception ex)
                {
                    bSuccess = false;
                    string[] strMessage = new string[5];
                    strMessage[0] = strCaption;
                    strMessage[1] = PelvoNo.Constants.Globals.GetStringForDisplay(ResourceStrings.strIDErrorMessageFillPatientStudy);
                    strMessage[2] = strFilter;
                    strMessage[3] = PelvoNo.Constants.Globals.GetStringForDisplay(ResourceStrings.strIDErrorMessageLeaveProgramToContinue);
                    strMessage[4] = StringHelpers.GetExceptionDetailsString(ex);
                    strLogMessage = string.Concat(strMessage);
                    PelvoNo.Logging.Common.Log(LogLevel.Error, strLogMessage, strLogMessage, ex);
                }
                if (!bSuccess)
                {
                    return false;
                }

                // A study with no series rows is treated like a missing study or patient: it is
                // logged, flagged as missing data and ends with false.
                if (mrag < 1)
                {
                    bSuccess = false;
                    bDataMissing = true;
                    strLogMessage = string.Concat(strCaption, PelvoNo.Messages.PelvoNoMessagesTable.GetString("FillPatientStudyData_ZeroRowsFormat"), strFilter);
                    PelvoNo.Logging.Common.Log(LogLevel.Error, strLogMessage, strLogMessage, string.Empty);
                }
                else
                {
                    try
                    {
                        // The series IDs are joined into one string with ExportSubFieldSeparator
                        // between them; rows "A" and "B" give "A" + separator + "B". The first row
                        // assigns instead of appending, so a value left from a previous call is
                        // replaced. Unlike the other values, StrSeriesIDs is not copied into
                        // Fields.
                        for (int iCnt = 0; iCnt < dsReader.Tables[0].Rows.Count; iCnt++)
                        {
                            if (iCnt == 0)
                            {
                                PS.StrSeriesIDs = dsReader.Tables[0].Rows[iCnt][0].ToString();
                            }
                            else
                            {
                                PS.StrSeriesIDs += ExportSubFieldSeparator + dsReader.Tables[0].Rows[iCnt][0].ToString();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure here returns false even though the study and patient values
                        // are already filled in PS.
                        bSuccess = false;
                        string[] strMessage = new string[5];
                        strMessage[0] = strCaption;
                        strMessage[1] = PelvoNo.Constants.Globals.GetStringForDisplay(ResourceStrings.strIDErrorMessageFillPatientStudySeriesIDs);
                        strMessage[2] = strFilter;
                        strMessage[3] = PelvoNo.Constants.Globals.GetStringForDisplay(ResourceStrings.strIDErrorMessageLeaveProgramToContinue);
                        strMessage[4] = StringHelpers.GetExceptionDetailsString(ex);
                        strLogMessage = string.Concat(strMessage);
                        PelvoNo.Logging.Common.Log(LogLevel.Error, strLogMessage, strLogMessage, ex);
                    }
                }
            }
            finally
            {
                // The connection is disposed on every exit, including the early return for a null
                // connection, where the null-conditional call does nothing.
                dbConnection?.Dispose();
            }
            // Reaching this line means all three queries ran. bSuccess is false only if the series
            // step failed, and bDataMissing may still be true because of an unparsable date or
            // time.
            return bSuccess;
        }
    }
}
