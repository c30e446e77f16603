/*
 * Holds the outcome of a cine conversion: a success flag, a duration, a log of messages, and
 * blacklist and fallback markers. Each constructor sets every field, with Log as an empty list and
 * the markers at NotBlacklisted and NoFallbackNeeded. A default-constructed value leaves Log null.
 * Equality, hashing and the operators ignore Log, so results that differ only in their messages
 * count as equal.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PelvoNo.Media;

namespace PelvoNo
{
    public struct ConvertCineRet
    {
        public bool Success;
        public int Duration;

        public List<string> Log;

        public BlacklistedDicom Blacklist;
        public FallbackDicom Fallback;

        public ConvertCineRet(bool inpSuccess)
        {
            Success = inpSuccess;
            Duration = 0;
            Log = new List<string> { };
            Blacklist = BlacklistedDicom.NotBlacklisted;
            Fallback = FallbackDicom.NoFallbackNeeded;
        }

        public ConvertCineRet(int inpDuration)
        {
            // Success follows from the duration: 0 or a negative value gives false, and 1 or more
            // gives true.
            Success = (inpDuration > 0);
            Duration = inpDuration;
            Log = new List<string> { };
            Blacklist = BlacklistedDicom.NotBlacklisted;
            Fallback = FallbackDicom.NoFallbackNeeded;
        }

        /// <summary>
        /// Success is taken as given here, so a successful result may carry Duration 0.
        /// </summary>
        public ConvertCineRet(bool inpSuccess, int inpDuration)
        {
            Success = inpSuccess;
            Duration = inpDuration;
            Log = new List<string> { };
            Blacklist = BlacklistedDicom.NotBlacklisted;
            Fallback = FallbackDicom.NoFallbackNeeded;
        }

        #region Comparison Methods
        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">Object to compare with</param>
        /// <returns>True if equal, false if not</returns>
        public override bool Equals(object obj)
        {
            // Null, or any object that is not a ConvertCineRet, yields false.
            if (obj is ConvertCineRet other)
            {
                return Success == other.Success
                    && Duration == other.Duration
                    && Blacklist == other.Blacklist
                    && Fallback == other.Fallback;
            }
            return false;
        }

        /// <summary>
        /// Returns the hash code for this object.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // Hashes the same four fields that Equals compares, so equal values share a hash code.
            return (Success, Duration, Blacklist, Fallback).GetHashCode();
        }

        public static bool operator ==(ConvertCineRet left, ConvertCineRet right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ConvertCineRet left, ConvertCineRet right)
        {
            return !(left == right);
        }
        #endregion
    }
}
