/*
 * Holds one audit entry as five settable values: two user names, a timestamp, an action and the
 * entry text, each property reading and writing its own private field without checks.
 */
using System;


namespace MomentumService
{
    public class AuditLog
    {
        /// <summary>
        /// Username and WinUser are separate strings; nothing here fills either from the current
        /// login.
        /// </summary>
        private string Username1;
        private string WinUser1;
        /// <summary>
        /// DateTime is a value type, so an entry never given a date reads DateTime.MinValue rather
        /// than null.
        /// </summary>
        private DateTime Date1;
        private string Action1;
        private string Entry1;

        public string Username
        {
            get
            {
                return this.Username1;
            }
            set
            {
                this.Username1 = value;
            }
        }

        public string WinUser
        {
            get
            {
                return this.WinUser1;
            }
            set
            {
                this.WinUser1 = value;
            }
        }

        public DateTime Date
        {
            get
            {
                return this.Date1;
            }
            set
            {
                this.Date1 = value;
            }
        }

        public string Action
        {
            get
            {
                return this.Action1;
            }
            set
            {
                this.Action1 = value;
            }
        }

        public string Entry
        {
            get
            {
                return this.Entry1;
            }
            set
            {
                this.Entry1 = value;
            }
        }
    }
}
