/*
 * Runs a database stored procedure that returns pending HL7 export rows, writes a text summary of
 * those rows to the log, and then runs a second procedure that updates the exported rows. Both
 * calls go through one connection from GetDBConnection(true). The connectionMode field chooses the
 * path: 0 uses SQL Server types and EXEC syntax, and any other value uses MySQL types and CALL
 * syntax. The failureCount field is passed unchanged to both procedures. Errors in the update step
 * are logged on their own, and any other error ends the run through the outer handler.
 */
using MomentumIPC;
using PelvoNo.Logging;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.ServiceProcess;
namespace SolraNix
{
    public partial class SolraNix : ServiceBase
    {
        /// <summary>
        /// Has no return value and never throws to its caller, because every exception is caught
        /// and passed to HLog.
        /// </summary>
        private void ExportHl7Messages()
        {
            string info;
            try
            {
                // The using block disposes the connection on every exit path, including when an
                // exception is thrown inside it.
                using (DbConnection conn = this.GetDBConnection(true))
                {
                    string name;
                    // failureCount is added to the command text, so the same value reaches both
                    // stored procedures.
                    if (connectionMode == 0)
                    {
                        name = "EXEC GetPatTrackAndUpdateStopRow " + failureCount + ";";
                    }
                    else
                    {
                        name = "CALL GetPatTrackAndUpdateStopRow(" + failureCount + ");";
                    }

                    DataSet result = new DataSet();
                    // The adapter opens and closes the connection itself if it is not already
                    // open. Fill adds one DataTable for each result set the procedure returns.
                    if (connectionMode == 0)
                    {
                        using (SqlDataAdapter dataAdapter = new SqlDataAdapter(name, (SqlConnection)conn))
                        {
                            dataAdapter.Fill(result);
                        }
                    }
                    else
                    {
                        using (MySqlDataAdapter dataAdapter = new MySqlDataAdapter(name, (MySqlConnection)conn))
                        {
                            dataAdapter.Fill(result);
                        }
                    }
                    string messages = String.Empty;
                    // Only the first result set is read. If the procedure returns none, Tables[0]
                    // throws and the outer catch logs it, so nothing is updated.
                    for (int i = 0; i < result.Tables[0].Rows.Count; i++)
                    {
                        // TimeIn and TimeOut are not checked for DBNull. A null value makes
                        // Convert throw, which ends the loop and skips both the log entry and the
                        // update.
                        DateTime startTime = Convert.ToDateTime(result.Tables[0].Rows[i]["TimeIn"]);
                        DateTime stopTime = Convert.ToDateTime(result.Tables[0].Rows[i]["TimeOut"]);
                        // Takes the calendar date from TimeIn and the time of day from TimeOut.
                        // For example, TimeIn at 23:50 and TimeOut at 00:10 the next day give
                        // 00:10 on TimeIn's date.
                        DateTime tripTime = startTime.Date + stopTime.TimeOfDay;
                        string inMethod = String.Empty;
                        // Every optional column defaults to an empty string when its value is
                        // DBNull, so a label is followed by nothing instead of causing an error.
                        if (!result.Tables[0].Rows[i].IsNull("InMethod"))
                        {
                            inMethod = result.Tables[0].Rows[i]["InMethod"].ToString();
                        }
                        string outMethodName = String.Empty;
                        if (!result.Tables[0].Rows[i].IsNull("OutMethod"))
                        {
                            outMethodName = result.Tables[0].Rows[i]["OutMethod"].ToString();
                        }
                        string outTimeStart = String.Empty;
                        if (!result.Tables[0].Rows[i].IsNull("OutTimeStart"))
                        {
                            DateTime start = Convert.ToDateTime(result.Tables[0].Rows[i]["OutTimeStart"]);
                            // Formats the time as a 14-digit value with no separators. OutTimeEnd
                            // below keeps the default DateTime or string text instead.
                            outTimeStart = start.ToString("yyyyMMddHHmmss");
                        }
                        string tripDuration = String.Empty;
                        if (!result.Tables[0].Rows[i].IsNull("TripDuration"))
                        {
                            tripDuration = result.Tables[0].Rows[i]["TripDuration"].ToString();
                        }
                        string inUserID = String.Empty;
                        if (!result.Tables[0].Rows[i].IsNull("InUserID"))
                        {
                            inUserID = result.Tables[0].Rows[i]["InUserID"].ToString();
                        }
                        string outTechId = String.Empty;
                        if (!result.Tables[0].Rows[i].IsNull("OutTechID"))
                        {
                            outTechId = result.Tables[0].Rows[i]["OutTechID"].ToString();
                        }
                        string outTimeEnd = String.Empty;
                        if (!result.Tables[0].Rows[i].IsNull("OutTimeEnd"))
                        {
                            outTimeEnd = result.Tables[0].Rows[i]["OutTimeEnd"].ToString();
                        }
                        string messageType = String.Empty;
                        if (!result.Tables[0].Rows[i].IsNull("HL7messageType"))
                        {
                            messageType = result.Tables[0].Rows[i]["HL7messageType"].ToString();
                        }
                        string ptID = String.Empty;
                        if (!result.Tables[0].Rows[i].IsNull("PtId"))
                        {
                            ptID = result.Tables[0].Rows[i]["PtId"].ToString();
                        }
                        string transID = String.Empty;
                        if (!result.Tables[0].Rows[i].IsNull("TransId"))
                        {
                            transID = result.Tables[0].Rows[i]["TransId"].ToString();
                        }
                        string hl7Message = String.Empty;
                        if (!result.Tables[0].Rows[i].IsNull("HL7Message"))
                        {
                            hl7Message = result.Tables[0].Rows[i]["HL7Message"].ToString();
                        }
                        // Each row becomes one line of labelled fields ending in a semicolon. The
                        // fields appear in a fixed order, not in the order of the table's columns.
                        messages = messages
                            + "InMethod: " + inMethod
                            + ", OutMethod: " + outMethodName
                            + ", OutTimeStart: " + outTimeStart
                            + ", TripDuration: " + tripDuration
                            + ", TripTime: " + tripTime.ToString()
                            + ", InUserID: " + inUserID
                            + ", OutTechID: " + outTechId
                            + ", OutTimeEnd: " + outTimeEnd
                            + ", HL7messageType: " + messageType
                            + ", PtId: " + ptID
                            + ", TransId: " + transID
                            + ", HL7Message: " + hl7Message
                            + ";";
                        // A newline goes between rows but not after the last one, so N rows give N
                        // lines.
                        if (i < result.Tables[0].Rows.Count - 1)
                        {
                            messages = messages + Environment.NewLine;
                        }
                    }
                    // The update procedure runs only when at least one row was read. An empty
                    // result logs nothing and changes nothing.
                    if (result.Tables[0].Rows.Count > 0)
                    {
                        logger.Info("Exported " + result.Tables[0].Rows.Count.ToString() + " HL7 message rows:" + Environment.NewLine + messages);
                        if (connectionMode == 0)
                        {
                            name = "EXEC UpdateExportedHL7Messages " + failureCount + ";";
                        }
                        else
                        {
                            name = "CALL UpdateExportedHL7Messages(" + failureCount + ");";
                        }
                        try
                        {
                            DbCommand cmd;
                            if (connectionMode == 0)
                            {
                                // Casting to the concrete connection type matches the
                                // connectionMode branch, so the command comes from the matching
                                // provider.
                                cmd = ((SqlConnection)conn).CreateCommand();
                            }
                            else
                            {
                                cmd = ((MySqlConnection)conn).CreateCommand();
                            }
                            cmd.CommandText = name;
                            // Only a positive count is logged. A result of zero, or -1 from a
                            // provider that does not report affected rows, adds no log entry.
                            int rowsUpdated = cmd.ExecuteNonQuery();
                            if (rowsUpdated > 0)
                            {
                                logger.Info("Updated " + rowsUpdated + " HL7 message rows.");
                            }
                        }
                        catch (Exception exc)
                        {
                            // The "Momentum Server error" prefix marks a failure in the update
                            // step, while the outer handler uses a different prefix for everything
                            // else.
                            info = "Momentum Server error: " + exc.Message;
                            HLog(LogLevel.Error, info, info, "HL7MONITOR", HL7ServiceEventType.GENERIC, true, exc);
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                // Catches failures in opening the connection, running the fetch, and reading rows.
                // None of these failures updates any rows.
                info = "Hl7 Server error: " + ex.Message;
                HLog(LogLevel.Error, info, info, "HL7MONITOR", HL7ServiceEventType.GENERIC, true, ex);
            }
        }
    }
}
