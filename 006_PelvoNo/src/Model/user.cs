using System;

namespace PelvoNo.Model
{
    public class user
    {
        // Fields
        private string username;
        private string password;
        private string realname;
        private int access;
        private string remoteip;
        /// <summary>
        /// Null when no action has been recorded for the user.
        /// </summary>
        private DateTime? lastaction;


        // Methods
        public user()
        {
        }

        // Properties
        public string Username
        {
            get
            {
                return this.username;
            }
            set
            {
                this.username = value;
            }
        }

        public string Password
        {
            get
            {
                return this.password;
            }
            set
            {
                this.password = value;
            }
        }

        public string Realname
        {
            get
            {
                return this.realname;
            }
            set
            {
                this.realname = value;
            }
        }

        /// <summary>
        /// A plain int with no range check here. Whatever meaning its values have is set by the
        /// code that reads it.
        /// </summary>
        public int Access
        {
            get
            {
                return this.access;
            }
            set
            {
                this.access = value;
            }
        }

        public string Remoteip
        {
            get
            {
                return this.remoteip;
            }
            set
            {
                this.remoteip = value;
            }
        }

        public DateTime? Lastaction
        {
            get
            {
                return this.lastaction;
            }
            set
            {
                this.lastaction = value;
            }
        }
    }
}
