/*
 * Bundles the settings for one SFTP connection (host, port, user, password and an optional
 * private-key stream) into a value type that compares field by field. The two constructors set
 * every field, and the equality members treat two instances as equal only when all six fields
 * match.
 */
using System;

namespace PelvoNo
{
    public struct SFTP_Params
    {
        public string Host;
        public int Port;
        public string User;
        public string Pass;
        public System.IO.Stream PrivateKey;
        public bool UsingPrivateKey;

        /// <summary>
        /// Uses port 22 and no key stream, with UsingPrivateKey left false.
        /// </summary>
        public SFTP_Params(string inpHost, string inpUser, string inpPass)
        {
            Host = inpHost;
            Port = 22;
            User = inpUser;
            Pass = inpPass;
            PrivateKey = null;
            UsingPrivateKey = false;
        }

        public SFTP_Params(string inpHost, int inpPort,  string inpUser, string inpPass, System.IO.Stream inpPrivateKey, bool inpUsingPrivateKey)
        {
            Host = inpHost;
            Port = inpPort;
            User = inpUser;
            Pass = inpPass;
            PrivateKey = inpPrivateKey;
            UsingPrivateKey = inpUsingPrivateKey;
        }

        public override bool Equals(object obj)
        {
            if (obj != null)
            {
                SFTP_Params comp = (SFTP_Params)obj;
                
                // Strings compare by content, but the Stream is compared by reference, so two
                // instances holding separate streams over the same key are unequal.
                if(Host == comp.Host && Port == comp.Port && User == comp.User && Pass == comp.Pass && PrivateKey == comp.PrivateKey && UsingPrivateKey == comp.UsingPrivateKey)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Hashes the same six fields that Equals compares, so instances that compare equal
            // also hash equally.
            return (Host, Port, User, Pass, PrivateKey, UsingPrivateKey).GetHashCode();
        }

        public static bool operator ==(SFTP_Params left, SFTP_Params right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(SFTP_Params left, SFTP_Params right)
        {
            return !(left == right);
        }
    }
}
