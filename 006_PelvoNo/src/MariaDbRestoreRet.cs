/*
 * Carries the outcome of a restore: a success flag, a uint counter Gen and a log object, with
 * equality and hashing built only on Success and Gen.
 */
using System;
using PelvoNo.Logging;

namespace PelvoNo
{
    public struct MariaDbRestoreRet
    {
        public MariaDbRestoreRet( bool inp_Success = false )
        {
            Success = inp_Success;
            // Log is readonly, so its reference is fixed here; default(MariaDbRestoreRet) skips
            // this constructor and leaves Log null.
            Log = new MomLog();

            //We set this in ctor
            Gen = 0;
        }

        public uint Gen;
        public bool Success;
        public readonly MomLog Log;

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var a = (MariaDbRestoreRet)obj;

            if (Success != a.Success)
                return false;

            return Gen == a.Gen;
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields Equals compares, so equal values hash alike.
            return (Success, Gen).GetHashCode();
        }

        public static bool operator ==(MariaDbRestoreRet left, MariaDbRestoreRet right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(MariaDbRestoreRet left, MariaDbRestoreRet right)
        {
            return !(left == right);
        }
    }
}
