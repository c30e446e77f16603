/*
 * Walks a study, then a series, then an image through the database, building each SQL statement by
 * joining resource strings with the record id and running it through dbHelper. Each level first
 * runs a scalar query and branches on whether the Int64 result is zero. On zero, the study and
 * series levels read another id, run one more statement and pass that id one level down, while the
 * image level runs a single statement and stops. Otherwise each level runs one combined non-query,
 * and vistaLookup travels unchanged down the chain, choosing the resource pair each level splices
 * in.
 */
using System;
using MomentumIPC;
using PelvoNo.Logging;
using CodeHelpers;


namespace MomentumDICOMService
{
    public partial class DICOMDB
    {
        #region DB/Archive/host maintenance Functions
        /// <summary>
        /// Returns nothing, so the only results are database changes or a CRITICAL log entry.
        /// </summary>
        private void ProcessStudyRecord(int studyID, bool vistaLookup = false)
        {
            string defaultVal;
            string vistaLookupVal;

            // The string this level reads as defaultVal for a given flag is the one
            // ProcessSeriesRecord reads as vistaLookupVal for the same flag, so adjacent levels
            // share fragments.
            if (vistaLookup)
            {
                defaultVal = StringResources.ReadString(5935);
                vistaLookupVal = StringResources.ReadString(5967);
            }
            else
            {
                defaultVal = StringResources.ReadString(5922);
                vistaLookupVal = StringResources.ReadString(5954);
            }

            try
            {
                // The unboxing cast on the next line only succeeds if the scalar comes back as a
                // boxed 64-bit integer; any other type throws InvalidCastException into the catch
                // below.
                object pid = dbHelper.CreateCommand(StringResources.ReadString(12236) + vistaLookupVal + StringResources.ReadString(7569) + studyID.ToString()).ExecuteScalar();
                if ((Int64)pid == 0)
                {
                    // ExecuteScalar yields null when no row returns and DBNull.Value when the
                    // first column is NULL, and both are screened out before unboxing.
                    pid = dbHelper.CreateCommand(StringResources.ReadString(7114) + defaultVal + StringResources.ReadString(7569) + studyID.ToString()).ExecuteScalar();
                    if (pid != null)
                    {
                        if (!DBNull.Value.Equals(pid))
                        {
                            // This statement runs before the descent; if it throws, the series
                            // level is never reached.
                            dbHelper.CreateCommand(StringResources.ReadString(7321) + defaultVal + StringResources.ReadString(7569) + studyID.ToString()).ExecuteNonQuery();
                            // Unlike the Int64 cast above, this unboxing needs a boxed Int32, so a
                            // scalar of any other type throws here.
                            int id = (int)pid;
                            // ProcessSeriesRecord catches and logs its own exceptions, so a
                            // failure there never reaches this catch.
                            ProcessSeriesRecord(id, vistaLookup);
                        }
                    }
                }
                else
                {
                    // Embeds vistaLookupVal with the study id twice, ends with the bare id, and
                    // sends all parts as a single command.
                    string query = StringResources.ReadString(9166) + defaultVal
                        + StringResources.ReadString(12307) + vistaLookupVal + StringResources.ReadString(7569) + studyID.ToString()
                        + StringResources.ReadString(12424) + vistaLookupVal + StringResources.ReadString(7569) + studyID.ToString()
                        + StringResources.ReadString(12515) + studyID.ToString();
                    dbHelper.CreateCommand(query).ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // An inner exception's text is appended after a resource separator, so the log
                // carries both stacks.
                string s = ex.ToString();
                if (ex.InnerException != null)
                {
                    s += StringResources.ReadString(1207) + ex.InnerException.ToString();
                }
                string log = String.Format(StringResources.ReadString(12554), s);
                // The formatted text goes in as both message arguments, and the final boolean is
                // true for any nonzero stored integer.
                DGlobals.service.DLog(LogLevel.CRITICAL, log, log, StringResources.ReadString(2018), DICOMEventType.SUCCESS, ResourceData.ReadInt32(3028) != 0, ex);
            }
        }

        private void ProcessSeriesRecord(int seriesID, bool vistaLookup = false)
        {
            string defaultVal;
            string vistaLookupVal;

            // Same selection as the study level, shifted one resource down: for either flag this
            // defaultVal is the image level's vistaLookupVal.
            if (vistaLookup)
            {
                defaultVal = StringResources.ReadString(5901);
                vistaLookupVal = StringResources.ReadString(5935);
            }
            else
            {
                defaultVal = StringResources.ReadString(5886);
                vistaLookupVal = StringResources.ReadString(5922);
            }

            try
            {
                object pid = dbHelper.CreateCommand(StringResources.ReadString(12613) + vistaLookupVal + StringResources.ReadString(7489) + seriesID.ToString()).ExecuteScalar();
                if ((Int64)pid == 0)
                {
                    pid = dbHelper.CreateCommand(StringResources.ReadString(6958) + defaultVal + StringResources.ReadString(7489) + seriesID.ToString()).ExecuteScalar();
                    // The same null and DBNull checks as the study level, folded into one
                    // condition.
                    if (pid != null && !DBNull.Value.Equals(pid))
                    {
                        dbHelper.CreateCommand(StringResources.ReadString(7321) + defaultVal + StringResources.ReadString(7489) + seriesID.ToString()).ExecuteNonQuery();
                        int id = (int)pid;
                        ProcessImageRecord(id, vistaLookup);
                    }
                }
                else
                {
                    // Same shape as the study level's combined statement, with three
                    // vistaLookupVal fragments before the trailing id.
                    string query = StringResources.ReadString(9166) + defaultVal
                        + StringResources.ReadString(12680) + vistaLookupVal + StringResources.ReadString(7489) + seriesID.ToString()
                        + StringResources.ReadString(12795) + vistaLookupVal + StringResources.ReadString(7489) + seriesID.ToString()
                        + StringResources.ReadString(12906) + vistaLookupVal + StringResources.ReadString(7489) + seriesID.ToString()
                        + StringResources.ReadString(12995) + seriesID.ToString();
                    dbHelper.CreateCommand(query).ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                string s = ex.ToString();
                if (ex.InnerException != null)
                {
                    s += StringResources.ReadString(1207) + ex.InnerException.ToString();
                }
                string log = String.Format(StringResources.ReadString(13034), s);
                DGlobals.service.DLog(LogLevel.CRITICAL, log, log, StringResources.ReadString(2018), DICOMEventType.SUCCESS, ResourceData.ReadInt32(3108) != 0, ex);
            }
        }

        /// <summary>
        /// Bottom of the chain: neither branch calls any further level.
        /// </summary>
        private void ProcessImageRecord(int imageID, bool vistaLookup = false)
        {
            string defaultVal;
            string vistaLookupVal;

            if (vistaLookup)
            {
                defaultVal = StringResources.ReadString(5863);
                vistaLookupVal = StringResources.ReadString(5901);
            }
            else
            {
                defaultVal = StringResources.ReadString(5846);
                vistaLookupVal = StringResources.ReadString(5886);
            }

            try
            {
                object pid = dbHelper.CreateCommand(StringResources.ReadString(13091) + vistaLookupVal + StringResources.ReadString(13158) + imageID.ToString()).ExecuteScalar();
                // On zero only one statement runs, with no second lookup as in the levels above.
                if ((Int64)pid == 0)
                {
                    dbHelper.CreateCommand(StringResources.ReadString(7321) + defaultVal + StringResources.ReadString(13158) + imageID.ToString()).ExecuteNonQuery();
                }
                else
                {
                    string query = StringResources.ReadString(9166) + defaultVal
                        + StringResources.ReadString(13195) + vistaLookupVal + StringResources.ReadString(13158) + imageID.ToString()
                        + StringResources.ReadString(12795) + vistaLookupVal + StringResources.ReadString(13158) + imageID.ToString()
                        + StringResources.ReadString(13310) + vistaLookupVal + StringResources.ReadString(13158) + imageID.ToString()
                        + StringResources.ReadString(13401) + vistaLookupVal + StringResources.ReadString(7489) + imageID.ToString()
                        + StringResources.ReadString(13512) + imageID.ToString();
                    dbHelper.CreateCommand(query).ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                string s = ex.ToString();
                if (ex.InnerException != null)
                {
                    s += StringResources.ReadString(1207) + ex.InnerException.ToString();
                }
                string log = String.Format(StringResources.ReadString(13551), s);
                // The flag is read from its own resource here, separate from the study and series
                // levels, so each level's logging option is set independently.
                DGlobals.service.DLog(LogLevel.CRITICAL, log, log, StringResources.ReadString(2018), DICOMEventType.SUCCESS, ResourceData.ReadInt32(3204) != 0, ex);
            }
        }
        #endregion
    }
}
