namespace PelvoNo.Constants
{
    /// <summary>
    /// The parts of a MySQL connection string, and the queries that read the server version.
    /// </summary>
    public static class MySQLTables
    {
        public const string
            COL_SERVER = "server=",
            COL_PORT = ";port=",
            COL_DATABASE = ";database=",
            COL_UID = ";uid=",
            COL_PWD = ";pwd=",
            COL_DEFAULT_COMMAND_TIMEOUT = ";default command timeout=120";

        public const string
            COL_DBVERSION = "DBVersion",
            sVersionString = "SELECT VERSION() AS DBVersion",
            COL_MDBVERSION = "MDBVersion",
            sMDBVersionString = "SELECT @@version AS MDBVersion";
    }

    /// <summary>
    /// The server variables of MariaDB's folders.
    /// </summary>
    public static class MariaDBStrings
    {
        public const string COL_BASEDIR = "basedir", COL_DATADIR = "datadir";
    }

    /// <summary>
    /// The patient and study tables (current and archived) and the columns DBUtils reads from
    /// them.
    /// </summary>
    public static class Database
    {
        public const string strPATDBTABLE = "patients", strARCHIVEPATDBTABLE = "rev_patients",
            strSTUDBTABLE = "studies", strARCHIVESTUDBTABLE = "rev_studies";
        public const string strSTUCOL7_PATIENT_ID = "patId", strSTUCOL14_EMAIL = "email", strSTUCOL16_STUDY_NUM = "stuNum",
            strSTUCOL20_PATIENT_NUM = "patNum", strSTUCOL49_PHONE_NUMBER = "phone";
    }

    /// <summary>
    /// The errors that DBUtils leaves in Globals.strLastErrorTitle and strLastErrorMessage.
    /// </summary>
    public static class Messages
    {
        public const string errorTitle = "Database Error";

        public static class Errors
        {
            public const string strConnectionCreateTitle = "Database Connection Error",
                strConnectionCreateError = "{0}: the database connection could not be created.",
                strDatabaseQueryTitle = "Database Query Error",
                strDatabaseQueryError = "{0}: the query failed: {1}\r\n\r\n{2}";
        }
    }

    public static class DBStrings
    {
        public const string
            strError_IncorrectCredentials = "The database user name or password is incorrect.",
            strError_ConnectionDidNotOpen = "The connection to the database server did not open.";
    }
}

namespace PelvoNo
{
    /// <summary>
    /// The text of a failed database query, and the messages of the patient and study fill-in,
    /// read by name from the assembly's resource "PelvoNo.Messages+PelvoNoMessagesTable.resources".
    /// That resource is not part of this source, so a read throws MissingManifestResourceException.
    /// </summary>
    public static class Messages
    {
        public const string errDBGeneric = "A database error occurred";

        public static class PelvoNoMessagesTable
        {
            static readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(PelvoNoMessagesTable).FullName, typeof(PelvoNoMessagesTable).Assembly);

            public static string GetString(string strName)
            {
                return Resources.GetString(strName);
            }
        }
    }
}

namespace PelvoNo.Database
{
    /// <summary>
    /// The timestamps that start the lines of a MySQL or MariaDB error log: "2024-02-13T18:43:15.723429"
    /// (MySQL 5.6 and later, MariaDB 10.2 and later) or "240213 18:43:15" (older servers).
    /// </summary>
    public static class MySqlLogFormats
    {
        public static class Ver56Plus
        {
            public const int ToDateMinLength = 19, ToDateLength = 26;
        }

        public static class Default
        {
            public const int ToDateMinLength = 15, ToDateLength = 15;
        }
    }

    /// <summary>
    /// Where ParseMySqlLogLines finds the parts of an error-log line in the two layouts above:
    /// "2024-02-13 18:43:15 0 [Note] text" and "240213 18:43:15 [Note] text". A line that starts
    /// with "-mysql-" marks a server start, one that starts with "--- " a stop; a shorter line
    /// continues the one before it.
    /// </summary>
    public enum MySqlLogFileLineConsts
    {
        MinLineLength = 15,
        StartEventStartChar = 0, StartEventLength = 7, StartEventMinLineLength = 6,
        StopEventStartChar = 0, StopEventLength = 4, StopEventMinLineLength = 3,
        YearStartChar = 0, YearLength = 4, MonthStartChar = 5, MonthLength = 2, DayStartChar = 8, DayLength = 2, TimeStartChar = 11, TimeLength = 8,
        OldYearStartChar = 0, OldYearLength = 2, OldMonthStartChar = 2, OldMonthLength = 2, OldDayStartChar = 4, OldDayLength = 2, OldTimeStartChar = 7, OldTimeLength = 8,
        // MySQL 8 writes an error code such as "[MY-010116]" after the level.
        CodeTagLength = 11,
        LogMessageStartChar = 20, FallbackLogMessageStartChar = 0
    }
}

namespace PelvoNo.Database
{
    /// <summary>
    /// The pieces from which DBUtils builds its schema queries and their messages.
    /// </summary>
    public static class SQLText
    {
        public const string
            SELECT_STAR_FROM = "SELECT * FROM ",
            MYSQL_TABLE_COLUMNS = "INFORMATION_SCHEMA.COLUMNS",
            MYSQL_STATISTICS = "INFORMATION_SCHEMA.STATISTICS",
            SQL_WHERE_LEFT_PAREN = " WHERE (",
            SQL_COLUMN_TABLE_NAME = "TABLE_NAME",
            SQL_COLUMN_SCHEMA = "TABLE_SCHEMA",
            SQL_COLUMN_FIELD = "COLUMN_NAME",
            SQL_COLUMN_INDEXNAME = "INDEX_NAME",
            SQL_COLUMN_AWS_TYPE = "COLUMN_TYPE",
            SQL_AND = " AND ",
            EQUALS_SIGN = "=",
            QUOT = "'",
            RIGHT_PAREN = ")",
            ALTER_TABLE = "ALTER TABLE ",
            DROP_INDEX = " DROP INDEX ",
            CREATE_INDEX = "CREATE INDEX ",
            ON = " ON ",
            LEFT_PAREN_SPACE = " (",
            SPACE_RIGHT_PAREN_SEMI_COLON = ");",
            SINGLE_SEMI_COLON = ";",
            SPACE_DASH = " - ",
            MYSQL_CMD_TITLE = "MySQL command: ",
            NODATA__MESSAGE = " returned no data: ",
            ERROR_INDEX_ADD_FAILED = "Add Index Failed",
            ERROR_INDEX_EDIT_FAILED = "Edit Index Failed";

        public const char LEFT_PAREN_CHR = '(';
    }

    public static class MomentumConstants
    {
        /// <summary>
        /// The extension of MariaDB's error log.
        /// </summary>
        public const string LOGGING_EXTENSION = ".err";
    }

    public static class DatabaseDefines
    {
        /// <summary>
        /// The length of a name column when the schema can't tell it.
        /// </summary>
        public const int GENERIC_NAME_LENGTH = 64;
    }
}

namespace PelvoNo.Constants
{
    /// <summary>
    /// The redaction templates (MomentumTools.m_RedactionTemplateStrings): each is
    /// "manufacturer|model|rectangle string|..." and its rectangles are groups of four fields,
    /// X, Y, width and height.
    /// </summary>
    public static class Def
    {
        public const char chrDictionarySeparator = '|';
        public const int intLengthOfParametersForRedactionTemplate = 4, intMinNumberOfParametersForRedactionTemplate = 3;
        public const int intRedactionTemplateManufacturerIndex = 0, intRedactionTemplateModelNumberIndex = 1, intRedactionTemplateRectangleIndex = 2, intRectHeightIndex = 3;
        public const int intZero = 0, intSubOne = 1;
        public const string strRedactRectsRetSep = ",", strRemColorTextReplacement = ", model name: ", strHexColorBlack = ".";
        public static readonly System.Drawing.Rectangle[] emptyRectangle = new System.Drawing.Rectangle[0];
    }

    /// <summary>
    /// The texts of the redaction errors.
    /// </summary>
    public static class Labels
    {
        public const string strError = "Error", strNoFormattedManufValueReturned = "No manufacturer found: ",
            strNoManufacturerModelRectangle = "No redaction rectangle for manufacturer ",
            WriteComment = "The comment could not be written: ";
    }

    public static class Constants
    {
        /// <summary>
        /// The order states and titles that the background service reports for a series it
        /// processes on an IPC command.
        /// </summary>
        public const string ORDER_STATUS_IN_PROCESS_PREVIEW = "Preview processing complete", ORDER_STATUS_IN_PROCESS_COMPLETE = "Processing complete",
            ORDER_STATUS_ERROR_POST_PROCESSING = "Preview processing failed", ORDER_STATUS_ERROR_IN_PROCESS = "Processing failed",
            ORDER_STATUS_ARCHIVE = " (archive)", ORDER_STATUS_PACS = " (PACS)", STR_MEDGEOMETRY = "Series processing", CONST_ERROR_TITLE = "Error",
            INCOMING_COMMAND_PROCESS_HOSPITAL_DATA = "Incoming command: process series", STR_SENT_UI_BROADCAST_FAILURE = "The broadcast to the clients failed.",
            STR_SEND_ERROR = "Sending the series result failed: ";

        /// <summary>
        /// The largest video frame, width by height, that cine conversion writes.
        /// </summary>
        public const int kMaxROWS = 1920, kMaxCOLS = 1080;

        public const string cstrMsgUnknownClass = "The object is of an unknown class.";
        public const string strEffectiveDICOMImageModel = ", model: ";

        /// <summary>
        /// Where each service's image log folder is set (under the service's name), the value that
        /// holds it, and what separates several folders in it.
        /// </summary>
        public const string REGKEY_RAD_SERVICES_LOG_DIR = "SOFTWARE\\TorlaDor\\Services\\", REGKEY_OFWLOGDIRIMGPATH = "LogImagePath", PATH_SEPARATOR = ";";

        /// <summary>
        /// The root of the DICOM instance UIDs this workstation makes, and their trace line.
        /// </summary>
        public const string STR_WORKSTATION_RADIOLOGY_UID_PREFIX = "1.2.999.1.", MTH_CREATE_DICOM_INSTANCE_UID = "CreateDicomInstanceUid: created", T_QUOTE = "'";

        /// <summary>
        /// What separates the series numbers of a study and the columns of an image's details, and
        /// the image types of cine clips.
        /// </summary>
        public const char DELIM = '|';
        public const string IMG_TYPE_CINE_CT = "CINE_CT", IMG_TYPE_MPEG = "MPEG";

        /// <summary>
        /// The service tools: the title of their log entries, the status of a running service,
        /// and the installer that MomentumTools.InstallDotNet40ServiceLocal runs (from the
        /// framework folder, next to this library) with its two options.
        /// </summary>
        public const string ERROR_MESSAGE_IDENTIFIER = "Error", SERVICE_RUNNING = "Running";
        /// <summary>
        /// The user accounts, and the study and series tables (current and archived) with the
        /// columns that DBUtils looks them up by.
        /// </summary>
        public const string strUserAccountsTable = "user_accounts";
        public const string strCurrentStudiesLookupTable = "studies", strArchivedStudiesLookupTable = "rev_studies",
            strCurrentSeriesLookupTable = "series", strArchivedSeriesLookupTable = "rev_series";
        public const string strStudyNumberCol = "stuNum", strStudyInstanceUIDCol = "stuInstId",
            strSeriesNumberCol = "serNum", strSeriesInstanceUIDCol = "serInstId", strFkStudyIDCol = "stuNum";

        public const string INSTALL_UTIL_PATH = @"\InstallUtil.exe", SERVICE_INSTALL = "/i", SERVICE_UNINSTALL = "/u";
    }
}

namespace PelvoNo.Constants
{
    /// <summary>
    /// The user levels of user_accounts.USER_LEVEL (root is 3).
    /// </summary>
    public static class Access_Levels
    {
        public const int User = 1, Technician = 2, Administrator = 3;
    }

    /// <summary>
    /// The privilege names the viewer looks up and the answers of DBUtils.getUserPrivilegeValue.
    /// </summary>
    public static class Privileges
    {
        public const string LIMITED_STUDIES = "LimitedStudies", MODIFY = "Modify", COLLECTION_PROTOCOL_PRIVILEGE = "CollectionProtocol";
        public const int PRIVILEGE_DISABLED = 0, PRIVILEGE_ENABLED = 1, PRIVILEGE_NOT_FOUND = -1;
    }
}
