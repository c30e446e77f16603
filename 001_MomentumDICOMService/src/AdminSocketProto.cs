/*
 * Holds the byte constants of the administration socket protocol: a two-part revision, command
 * codes in numeric blocks (settings and databases from 1, AE entries from 16, AE verification at
 * 32, users and the access log from 48, hangup at 255), message codes, error codes and access
 * levels.
 */
using MomentumIPC;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace MomentumDICOMService
{
    public static class AdminSocketProto
    {
        public const byte MINOR_REV = 7;
        public const byte MAJOR_REV = 0;

        public const byte CMD_REQUEST_SETTINGS = 1;
        public const byte CMD_SEND_SETTINGS = 2;
        public const byte CMD_ADD_IMAGES = 5;
        public const byte CMD_CREATE_DB = 6;
        public const byte CMD_CREATE_IMAGE_DB = 7;
        public const byte CMD_CREATE_IMAGE_DB_ARCHIVE = 8;
        public const byte CMD_ADD_IMAGES_ARCHIVE = 9;

        public const byte CMD_REQUEST_AE_LIST = 16;
        public const byte CMD_REMOVE_AE = 17;
        public const byte CMD_ADD_AE = 18;

        public const byte CMD_VERIFY_AE = 32;

        public const byte CMD_REQUEST_USER_LIST = 48;
        public const byte CMD_REMOVE_USER = 49;
        public const byte CMD_ADD_USER = 50;
        public const byte CMD_UPDATE_USER = 51;
        public const byte CMD_UPDATE_PASS = 52;

        public const byte CMD_REQUEST_ACCESS_LOG = 53;

        public const byte CMD_HANGUP = 255;

        /// <summary>
        /// Message codes 1 to 4 share values with command codes, so a byte's meaning depends on
        /// which set it is read against.
        /// </summary>
        public const byte MSG_SERVER_SETTINGS = 1;
        public const byte MSG_AE_LIST = 2;
        public const byte MSG_USER_LIST = 3;
        public const byte MSG_ACCESS_LOG = 4;
        public const byte MSG_LOG = 128;


        public const byte ERR_INVALID_USER_PASS = 1;
        public const byte ERR_BAD_PROTO_VER = 2;
        public const byte ERR_ACCESS_LEVEL_TOO_LOW = 3;


        /// <summary>
        /// Access levels are ints rather than bytes, and run from 0 to 2.
        /// </summary>
        public const int ACCESS_LEVEL_NONE = 0;
        public const int ACCESS_LEVEL_READ_ONLY = 1;
        public const int ACCESS_LEVEL_ADMIN = 2;
    }

}
