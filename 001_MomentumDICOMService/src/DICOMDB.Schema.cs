/*
 * Creates, recreates and checks the DICOM service's database, and reads and deletes rows of its
 * user table, for the DICOMDB class. Schema work goes through
 * momentumTools.m_DBUtils.CreateDBSchema, and a default primary or archive config is written only
 * after that call succeeds. The setup checks and the user methods lock on the shared dbHelper
 * connection, select or query it, and hand rows to DBUserInfo or config setters. Failures are
 * logged through DGlobals.service.DLog and reported as false, null or an empty list, not rethrown.
 */
using System;
using System.IO;
using MySql.Data.MySqlClient;
using System.Data.Common;
using System.Linq;
using PelvoNo.Logging;
using System.Threading;
using System.Collections.Generic;
using PelvoNo;
using PelvoNo.Database;
using MomentumIPC;

namespace MomentumDICOMService
{
    public partial class DICOMDB
    {
        /// <summary>
        /// Only an exception from DatabaseExists leads to the create branch; if the call returns,
        /// true or false, the method returns true without creating anything.
        /// </summary>
        public bool EnsureDatabaseExists( string dbName )
        {
            try
            {
                var exists = dbHelper.DatabaseExists( dbName );
            }
            catch
            {
                // Shared by both catch blocks below; each one builds its own title before logging.
                string title;
                
                try
                {
                    /// Creating new database
                    /// 
                    int result = dbHelper.CreateCommand( string.Format( "CREATE DATABASE `{0}`", dbName ) ).ExecuteNonQuery();
                }
                catch(Exception x)
                {
                    // A failed CREATE is logged as DICOM_DBBug and ends the method; the existence
                    // re-check below is skipped.
                    title = string.Format( "DICOM service error", x.ToString() );
                    DGlobals.service.DLog( LogLevel.Secure, title, title, "MomentumDICOMService.DICOMDB", DICOMEventType.DICOM_DBBug, false, x );
                    return false;
                }

                /// Check for database
                try
                {
                    // Re-checks after creating, so that a database that still cannot be reached
                    // returns false and is logged as DICOM_DBError.
                    var exists = dbHelper.DatabaseExists( dbName );
                }
                catch (Exception x)
                {
                    title = string.Format( "DICOM service error", x.ToString() );
                    DGlobals.service.DLog( LogLevel.Secure, title, title, "MomentumDICOMService.DICOMDB", DICOMEventType.DICOM_DBError, false, x );
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Ignores the exists flag; a failed schema creation writes no default config and returns
        /// false.
        /// </summary>
        public bool CreateFullDB( string dbName )
        {
            // Split folders are switched off before the schema is built, so the flag stays off
            // even if creation fails.
            SetUseSplitFolders(false);

            bool exists;
            // The exists value is not read; any database already present is handled by
            // CreateDBSchema in Full mode.
            bool result = momentumTools.m_DBUtils.CreateDBSchema( dbName, out exists, DBUtils.CreateDBSchemaMode.Full, false );

            if( !result )
            {
                return false;
            }

            SetDefaultSystemConfig();

            return true;
        }

        /// <summary>
        /// Needs CheckArchiveDB to pass, rebuilds only the image tables, and then writes the
        /// primary default config, not the archive one.
        /// </summary>
        public bool RecreateImagesDB( string dbName )
        {
            if( !CheckArchiveDB() )
            {
                return false;
            }

            bool exists;
            bool result = momentumTools.m_DBUtils.CreateDBSchema( dbName, out exists, DBUtils.CreateDBSchemaMode.ImagesOnly, false );

            if( !result )
            {
                return false;
            }

            SetDefaultSystemConfig();

            return true;
        }        

        /// <summary>
        /// Same guard as RecreateImagesDB, but builds the full schema and writes the archive
        /// default config.
        /// </summary>
        public bool RecreateArchiveDB( string dbName )
        {
            if( !CheckArchiveDB() )
            {
                return false;
            }

            bool exists;
            bool result = momentumTools.m_DBUtils.CreateDBSchema( dbName, out exists, DBUtils.CreateDBSchemaMode.Full, false );

            if( !result )
            {
                return false;
            }

            SetDefaultArchiveSystemConfig();

            return true;
        }

        /// <summary>
        /// If CheckDB fails, split folders are turned off and the method returns without taking the
        /// lock or reading any config.
        /// </summary>
        public void CheckSetup()
        {
            if( !CheckDB() )
            {
                SetUseSplitFolders( false );
                return;
            }

            /// Acquire a lock to prevent race conditions
            /// 
            DBHelper localHelper = dbHelper;
            // The lock is taken on a local copy of dbHelper so that Exit releases the same object
            // Enter locked, even if the field changes meanwhile. Enter sets localIsLocked to true
            // only once the lock is held, so the finally block exits only a lock that was taken.
            bool localIsLocked = false;
            try
            {
                System.Threading.Monitor.Enter( localHelper, ref localIsLocked );

                // Selects dbName on the connection so that QueryPrimaryLong reads from this
                // database.
                dbHelper.CreateCommand( "use " + dbName + ";" ).ExecuteNonQuery();

                // The flag is reset here and again in the catch, so an exception at any step after
                // the lock leaves split folders off.
                SetUseSplitFolders( false );

                /// Read system config for other filter fields
                SetSystemConfig( QueryPrimaryLong() );
            }
            catch( Exception x )
            {
                SetUseSplitFolders( false );

                string error = x.ToString();
                if( x.InnerException != null )
                    error += Environment.NewLine + "Inner error: " + x.InnerException.ToString();

                string message = string.Format( "DICOM service error: {0}", error );
                DGlobals.service.DLog( LogLevel.Secure, message, message, "MomentumDICOMService.DICOMDB", DICOMEventType.DICOM_DBError, false, x );
            }
            finally
            {
                if( localIsLocked )
                    System.Threading.Monitor.Exit( localHelper );
            }
        }

        /// <summary>
        /// Mirrors CheckSetup for the archive: the archive flag is cleared on every failure path,
        /// and the config comes from QuerySecondaryLong.
        /// </summary>
        public void CheckArchiveSetup()
        {
            if( !CheckDB() )
            {
                SetIsArchiveDB( false );
                return;
            }

            /// Acquire a lock to prevent race conditions
            /// 
            DBHelper localHelper = dbHelper;
            bool localIsLocked = false;
            try
            {
                System.Threading.Monitor.Enter( localHelper, ref localIsLocked );

                dbHelper.CreateCommand( "use " + dbName + ";" ).ExecuteNonQuery();

                SetIsArchiveDB( false );

                /// Read system config for other filter fields
                SetArchiveSystemConfig( QuerySecondaryLong() );
            }
            catch( Exception x )
            {
                SetIsArchiveDB( false );

                string error = x.ToString();
                if( x.InnerException != null )
                    error += Environment.NewLine + "Inner error: " + x.InnerException.ToString();

                string message = string.Format( "DICOM service error: {0}", error );
                DGlobals.service.DLog( LogLevel.Secure, message, message, "MomentumDICOMService.DICOMDB", DICOMEventType.DICOM_DBError, false, x );
            }
            finally
            {
                if( localIsLocked )
                    System.Threading.Monitor.Exit( localHelper );
            }
        }

        /// <summary>
        /// Returns null when either database check fails, when the helper is not connected, when no
        /// row matches, or when the query throws.
        /// </summary>
        public DBUserInfo GetUser( string login )
        {
            DBUserInfo rval = null;

            /// Acquire a lock to prevent race conditions
            /// 
            DBHelper localHelper = dbHelper;
            bool localIsLocked = false;
            try
            {
                System.Threading.Monitor.Enter( localHelper, ref localIsLocked );

                // Both checks run inside the lock; returning here still passes through the finally
                // block that releases it.
                if( !CheckDB() || !CheckArchiveDB() )
                    return rval;

                if( dbHelper.IsConnected )
                {
                    DbDataReader reader = null;
                    try
                    {
                        // The login is escaped and wrapped in single quotes; if several rows
                        // match, only the first is turned into a DBUserInfo.
                        reader = dbHelper.CreateCommand( "SELECT * FROM " + DBUserInfo.kDBTableName + " WHERE `login`='" +
                                                         dbHelper.EscapeString( login ) + "'" ).ExecuteReader();
                        if( reader.Read() )
                            rval = DBUserInfo.CreateFromData( reader );
                    }
                    catch( Exception x )
                    {
                        string error = x.ToString();
                        if( x.InnerException != null )
                            error += Environment.NewLine + "Inner error: " + x.InnerException.ToString();

                        string message = string.Format( "DICOM service error: {0}", error );
                        DGlobals.service.DLog( LogLevel.Secure, message, message, "MomentumDICOMService.DICOMDB", DICOMEventType.DICOM_DBBug, false, x );
                    }
                    finally
                    {
                        // Closing the reader in finally frees the connection for the next command
                        // even after a read error.
                        if( reader != null )
                            reader.Close();
                    }
                }
            }
            finally
            {
                if( localIsLocked )
                    System.Threading.Monitor.Exit( localHelper );
            }

            return rval;
        }

        /// <summary>
        /// Failed checks or a missing connection give a fresh empty list. If a read throws partway
        /// through, the users read so far are returned, for example two of five rows.
        /// </summary>
        public List<DBUserInfo> GetUsers()
        {
            List<DBUserInfo> rval = new List<DBUserInfo>();

            /// Acquire a lock to prevent race conditions
            /// 
            DBHelper localHelper = dbHelper;
            bool localIsLocked = false;
            try
            {
                System.Threading.Monitor.Enter( localHelper, ref localIsLocked );

                if( !CheckDB() || !CheckArchiveDB() )
                    return new List<DBUserInfo>();

                if( dbHelper.IsConnected )
                {
                    DbDataReader reader = null;
                    try
                    {
                        reader = dbHelper.CreateCommand( "select * from " + DBUserInfo.kDBTableName ).ExecuteReader();
                        while( reader.Read() )
                            rval.Add( DBUserInfo.CreateFromData( reader ) );
                    }
                    catch( Exception x )
                    {
                        string error = x.ToString();
                        if( x.InnerException != null )
                            error += Environment.NewLine + "Inner error: " + x.InnerException.ToString();

                        string message = string.Format( "DICOM service error: {0}", error );
                        DGlobals.service.DLog( LogLevel.Secure, message, message, "MomentumDICOMService.DICOMDB", DICOMEventType.DICOM_DBBug, false, x );
                    }
                    finally
                    {
                        if( reader != null )
                            reader.Close();
                    }
                }
                else
                {
                    return new List<DBUserInfo>();
                }
            }
            finally
            {
                if( localIsLocked )
                    System.Threading.Monitor.Exit( localHelper );
            }

            return rval;
        }
        
        /// <summary>
        /// Unlike GetUser, no CheckDB or connection check runs first; the count of deleted rows is
        /// not used, and an unknown login deletes nothing without an error.
        /// </summary>
        public void UserDelete(string login)
        {
            /// Acquire a lock to prevent race conditions
            DBHelper localHelper = dbHelper;
            bool localIsLocked = false;
            try
            {
                System.Threading.Monitor.Enter(localHelper, ref localIsLocked);

                int result = dbHelper.CreateCommand("DELETE FROM " + DBUserInfo.kDBTableName + " WHERE `login`='" +
                                                    dbHelper.EscapeString(login) + "'").ExecuteNonQuery();
            }
            catch (Exception x)
            {

                // The failure is only logged, so the caller cannot tell whether the row was
                // removed.
                string error = x.ToString();
                if (x.InnerException != null)
                    error += Environment.NewLine + "Inner error: " + x.InnerException.ToString();

                string message = string.Format("DICOM service error: {0}", error);
                DGlobals.service.DLog(LogLevel.Secure, message, message, "MomentumDICOMService.DICOMDB", DICOMEventType.DICOM_DBBug, false, x);
            }
            finally
            {
                if (localIsLocked)
                    System.Threading.Monitor.Exit(localHelper);
            }
        }
    }
}
