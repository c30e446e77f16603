using System.IO;

namespace MomentumIPC
{
    /// <summary>
    /// The administration protocol between the DICOM service's admin TCP service and the viewer's
    /// server settings: a header of four bytes, the login (a string as BinaryWriter writes it, then
    /// the 16 MD5 bytes of the password's UTF-16 text), an answer of a bool and, when refused, an
    /// error byte; then command bytes, each followed by its strings and numbers.
    /// </summary>
    public static class IPCUtil
    {
        /// <summary>
        /// The header is four 0x77 bytes; two of them are checked.
        /// </summary>
        public const byte HEADER_MAGICA = 0x77, HEADER_MAGICB = 0x77;
        public const int HEADER_MAGICA_INDEX = 0, HEADER_MAGICB_INDEX = 3;

        /// <summary>
        /// The access level a user needs to administer the service.
        /// </summary>
        public const int ACCESSLEVEL_ADMIN = 2;

        /// <summary>
        /// Whether the service has its database password (yes), or not and the option to give it
        /// is hidden or shown.
        /// </summary>
        public const byte PASSWORD_FILE_OPTION__YES = 0, PASSWORD_FILE_OPTION__NO_HIDE_OPTION = 1, PASSWORD_FILE_OPTION__NO_SHOW_OPTION = 2;

        /// <summary>
        /// The login's error bytes (1 user or password, 2 protocol, 3 access level) and the
        /// commands, which share small numbers: what a byte means depends on what is being read.
        /// </summary>
        public enum CommandCode : byte
        {
            INVALID_USERNAME = 1,
            INVALID_PASSWORD = 1,
            INVALID_HEADER = 2,
            INVALID_ACCESSLEVEL = 3,
            DICOM_SERVER_GET_INSTANCE_CONFIGURATION = 1,
            DICOM_SERVER_SET_INSTANCE_CONFIGURATION = 2,
            DICOM_SERVER_CREATE_DATABASE = 6,
            DICOM_SERVER_CLEAR_DATABASE = 7,
            DICOM_SERVER_REPAIR_DATABASE = 8,
            DICOM_SERVER_GET_LIST_OF_ASSOCIATIONS = 16,
            DICOM_SERVER_DELETE_AE = 17,
            DICOM_SERVER_ADD_AE = 18,
            DICOM_SERVER_ECHO_AE = 32,
            DICOM_SERVER_GET_LOG_NAMES = 48,
            DICOM_SERVER_DELETE_LOG = 49,
            ADD_USER = 50,
            MODIFY_USER = 51,
            RESET_PASS = 52,
            DICOM_SERVER_GET_LOG_FILE = 53,
            DICOM_SERVER_CREATE_LOG = 9,
            DICOM_SERVER_SET_CURRENT_LOG = 5,
            SHOW_GUI_MESSAGE_DIALOG = 128,
            DISCONNECT = 255,
            /// <summary>
            /// The requests for the entity and user lists (the protocol's CMD_REQUEST_AE_LIST and
            /// CMD_REQUEST_USER_LIST).
            /// </summary>
            REQUEST_AES = 16,
            REQUEST_USERS = 48,
            /// <summary>
            /// The viewer's server settings commands that the codes above do not name: the
            /// database or archive deleted, the database state and the backup settings saved, an
            /// entry selected.
            /// </summary>
            Delete_Database = 64,
            Delete_Archive,
            Save_Database,
            Backup_Settings,
            Select_Entry
        }

        /// <summary>
        /// A message's fields as the DICOM service reads them: a text length-prefixed
        /// (ReadStringFromStream), a number as 32 bits, a port as 16 bits.
        /// </summary>
        public static void Write(BinaryWriter writer, string value)
        {
            writer.Write(value ?? string.Empty);
        }

        public static void Write(BinaryWriter writer, int value)
        {
            writer.Write(value);
        }

        public static void Write(BinaryWriter writer, uint port)
        {
            writer.Write((ushort)port);
        }
    }

    public static class MomentumMain
    {
        /// <summary>
        /// A string as BinaryWriter.Write(string) writes it: its length, then its UTF-8 bytes.
        /// </summary>
        public static string ReadStringFromStream(BinaryReader reader)
        {
            return reader.ReadString();
        }
    }
}
