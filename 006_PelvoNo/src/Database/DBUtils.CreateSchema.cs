using System;
using System.Data;
using System.Linq;
using System.Reflection;

namespace PelvoNo.Database
{
    public partial class DBUtils
    {
        /// <summary>
        /// Returns false when the database is missing or when a batch fails with an error other
        /// than "object already exists". bCreatedTables is set only after every batch has run or
        /// been tolerated.
        /// </summary>
        public bool CreateDBSchema(string dbName, out bool bCreatedTables, CreateDBSchemaMode createMode,
          bool bDropTables = false)
        {
            bCreatedTables = false;      // Assume failure (obviously)

            // Before continuing, verify that the DB exists.
            if (VerifyDatabaseExists(dbName) != 1)
                return false;

            // Determine if we should create which tables...
            bool bCreateUserManagementTables;
            bool bCreateImagingTables = false;

            bool bDropIndexes = false;
            // Dropping forces every flag on, so the group counts below are never checked.
            if (bDropTables)
                bCreateUserManagementTables = bCreateImagingTables = bDropIndexes = true;
            else
            {
                // This default is kept in DeviceManagement mode, which does not reassign it.
                bCreateUserManagementTables = (GetNumAppTables(this) < ExpectedNumUserMgtTables);

                // If we are only to create certain tables, test for that at this point...
                if (createMode == CreateDBSchemaMode.Full)
                {
                    // Since 'All' requested, we simply need to check to make sure
                    // that either none or all of the user management tables exist,
                    // and likewise that either none or all of the imaging tables exist...

                    int numUserMgtTables = GetNumAppTables(this);
                    int numImagingTables = DBUtils.GetNumAppTables(this, ExpectedImagingTables);
                    // In 'All' mode the flag is true only when both groups are complete, or both
                    // are empty (0 and 0). A partial set of either group leaves it false.
                    bCreateUserManagementTables = (((numUserMgtTables == ExpectedNumUserMgtTables) && (numImagingTables == ExpectedImagingTables)) ||
                      ((numUserMgtTables == 0) && (numImagingTables == 0)));
                }
                else if (createMode == CreateDBSchemaMode.UserManagement)
                {
                    if (GetNumAppTables(this) != ExpectedNumUserMgtTables)
                    {
                        // Not all user management tables were found, so
                        // create 'em...
                        bCreateUserManagementTables = true;
                    }
                    else    // User management tables are present, so set flag accordingly...
                        bCreateUserManagementTables = false;

                    // Since the only user mgt tables are in the Imaging DB,
                    // we need to ensure that the DB for imaging is created
                    // (which will create the user management tables in the process).
                    // So, when 'UserManagement' is requested, ensure that both
                    // sets of tables are created...
                    bCreateImagingTables = (DBUtils.GetNumAppTables(this, ExpectedImagingTables) != ExpectedImagingTables);
                }
                else if (createMode == CreateDBSchemaMode.ImagesOnly)
                {
                    bCreateUserManagementTables = (GetNumAppTables(this) != ExpectedNumUserMgtTables);

                    bCreateImagingTables = (DBUtils.GetNumAppTables(this, ExpectedImagingTables) != ExpectedImagingTables);
                }
                else if (createMode == CreateDBSchemaMode.DeviceManagement)
                {
                    // In DeviceManagement mode this flag tracks the device management tables, not
                    // the imaging ones.
                    bCreateImagingTables = (DBUtils.GetNumAppTables(this, ExpectedDeviceMgtTables) != ExpectedDeviceMgtTables);
                }

                // Technically, only one 'if' statement should be executed 
                // above since we're assuring the user that we can create
                // a particular set of tables.  If that's not the case, we'll
                // proceed anyway, but we won't create tables for which
                // we cannot ensure the user...
            }
            Assembly assembly = Assembly.GetExecutingAssembly();

            string fullSqlScript = string.Empty;
            // The script is built in a fixed order: user management, then imaging, then device
            // management. Within each group the drop script comes before the create script.
            if (createMode == CreateDBSchemaMode.Full || createMode == CreateDBSchemaMode.UserManagement)
            {
                // Add user management tables...
                if (bDropTables)
                {
                    // Drop all the tables first...
                    fullSqlScript += LANMEZAUtils.GetTextFromTextResource(LogManager.AssemblyPathName,
                      ConstantsLib.SCHEMA_PATH + @".UserManagement.DropTables.DataAdministrator.ddl");
                }
                fullSqlScript += LANMEZAUtils.GetTextFromTextResource(LogManager.AssemblyPathName,
                   ConstantsLib.SCHEMA_PATH + @".UserManagement.PrimaryTables.Role.ddl");
            }
            if (createMode == CreateDBSchemaMode.Full || createMode == CreateDBSchemaMode.ImagesOnly)
            {
                // Add imaging tables...
                if (bDropTables)
                {
                    fullSqlScript += LANMEZAUtils.GetTextFromTextResource(LogManager.AssemblyPathName,
                       ConstantsLib.SCHEMA_PATH + @".Imaging.DropTables.DataAdministrator.ddl");
                }
                // The logins script is appended when dropping, when user management tables are
                // being created, or when the default schema is "Imaging". Otherwise the imaging
                // group adds only its drop script, if any.
                if (bDropTables || bCreateUserManagementTables || (CommonLANMEZA.GetDefaultSchema(this) == "Imaging"))
                {
                    // We only create dependency tables (e.g., logins, permissions) in the Imaging DB,
                    // or if we're explicitly told to create the user management tables,
                    // or if we're simply dropping all the tables/indexes...
                    fullSqlScript += LANMEZAUtils.GetTextFromTextResource(LogManager.AssemblyPathName,
                       ConstantsLib.SCHEMA_PATH + @".Imaging.Logins.DataAdministrator.ddl");
                }
            }
            if (createMode == CreateDBSchemaMode.Full || createMode == CreateDBSchemaMode.ImagesOnly ||
              createMode == CreateDBSchemaMode.DeviceManagement)
            {
                if (bDropTables)
                {
                    // Drop all the tables first...
                    fullSqlScript += LANMEZAUtils.GetTextFromTextResource(LogManager.AssemblyPathName,
                       ConstantsLib.SCHEMA_PATH + @".DeviceManagement.DropTables.DataAdministrator.ddl");
                }
                fullSqlScript += LANMEZAUtils.GetTextFromTextResource(LogManager.AssemblyPathName,
                  ConstantsLib.SCHEMA_PATH + "." + "DeviceManagement.PrimaryTables.DetectorType.ddl");
            }

            // Remove any 'SET' statements (usually issued by
            // MS SQL Server Management Studio when generating a
            // script via Tasks...Generate Script menu option) since they
            // aren't part of what we want to execute...
            string[] statementsToRemove = { @"SET QUOTED_IDENTIFIER ON", "SET ANSI_NULLS ON" };
            // The SET statements must be removed before the script is split into batches.
            fullSqlScript = LANMEZAUtils.RemoveStatements(fullSqlScript, statementsToRemove);

            // After using Microsoft's sqlcmd utility and reading 
            // how to separate multiple SQL statements by 'GO',
            // separating multiple statements means we cannot issue the ENTIRE script at once.
            // Instead, we must execute subsets of the script, according to where
            // the 'GO' keyword resides in between the full script...
            string[] tokens = { "GO" };
            // Each piece between "GO" separators is sent as its own batch. RemoveEmptyEntries
            // drops the empty pieces left by adjacent separators.
            string[] sqlScripts = fullSqlScript.Split(tokens, StringSplitOptions.RemoveEmptyEntries);
            for (int i=0; i<sqlScripts.Length; ++i)
            {
                string SQLScript = sqlScripts[i];
                if (!string.IsNullOrEmpty(SQLScript))
                {
                    // Create all tables...
                    try
                    {
                        dbHelper.ExecuteNonQuery(new DBHelper.PreparedStatement(SQLScript));
                    }
                    catch (Exception ex)
                    {
                        // First check to see if the exception is due to the table 
                        // that we are trying to create already exists (or for SQL Server, 
                        // "There is already an object named..." as the error). 
                        // If so, no fault and we continue.  Otherwise, report
                        // the error as a failure...
                        const string oracleCreateTableError = @"Oracle.DataAccess.Client.OracleException : ORA-00955: name is already used by an existing object";
                        string schemaCreationException = CommonLANMEZA.CleanSQLExceptionStr(ex.ToString());
                        // Only an exact match of the cleaned text counts as "already exists". The
                        // failing batch is then skipped and the remaining batches still run.
                        if (schemaCreationException.Equals(oracleCreateTableError) ||
                          schemaCreationException == @"System.Data.SqlClient.SqlException : There is already an object named")
                            continue;   // No error...continue...
                        else
                        {
                            // Only the exception type is traced here, not its message.
                            CommonLANMEZA.Trace(ConstantsLib.ERROR_CAPTION, $@"Error creating schema for database '{dbName}':{Environment.NewLine}{ex.GetType()}");
                            // An actual error occurred during the table creation,
                            // so return to the caller indicating this...
                            return false;
                        }
                    }
                }
            }

            // We had success and may have even created some tables -- if the
            // calculations for tables created reveal that we created the tables...
            bCreatedTables = bCreateUserManagementTables ||
              bCreateImagingTables || (createMode == CreateDBSchemaMode.DeviceManagement);

            // See if we got an error...
            bool success = (LastDBException == null);

            // The result follows LastDBException, not only the outcome of the batch loop.
            return success;
        }

        /// <summary>
        /// Creates the root user if it is needed, meaning that this is a newly created database with out the needed "demographics".
        /// </summary>
        /// <returns></returns>
        public bool CreateRootUserIfNeeded()
        {
            // when this method is called, we should already know that we are connected to the database and the table exists.
            DataSet tables;
            // The root user is attempted only when GetTables returns 0 for the user management
            // schema.
            if (GetTables(ConstantsLib.USER_MGMT_DB_SCHEMA, out tables) == 0)
            {
                // we were working on our new db, lets create root.
                string sql = ConstantsLib.SQL_PARAM + "spCreateRootUserIfNeeded";
                return ExecuteSP(sql);
            }

            // A false here can also mean the tables already exist, not that the attempt failed.
            return false;
        }
    }
}
