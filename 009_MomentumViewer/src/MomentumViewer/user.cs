/*
 * Holds one user's record (login name, password, real name, access level, remote IP and last
 * action time) as a plain mutable object whose properties read and write their backing fields
 * directly, with no validation or change handling.
 */
using System;

namespace MomentumViewer
{
    public class user
    {
        private string _username;
        private string _password;
        private string _realname;
        private int _access;
        private string _remoteip;
        /// <summary>
        /// Nullable, so it stays null until a time is assigned.
        /// </summary>
        private DateTime? _lastaction;

        /// <summary>
        /// Leaves every field at its default: strings null, access 0.
        /// </summary>
        public user()
        {

        }
        public string Username
        {

            get { return _username; }
            set { _username = value; }
        }
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        public string Realname
        {
            get { return _realname; }
            set { _realname = value; }
        }
        public int Access
        {
            get { return _access; }
            set { _access = value; }
        }
        public string Remoteip
        {
            get { return _remoteip; }
            set { _remoteip = value; }
        }
        public DateTime? Lastaction
        {
            get { return _lastaction; }
            set { _lastaction = value; }
        }
    }
}
