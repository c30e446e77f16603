/*
 * Converts a DateTime to the fractional number of days since midnight 17 November 1858 UTC, and
 * converts such a day count back.
 */
using System;

namespace Support
{
    internal class UnixTimeConverter
    {
        public static double ToUnixTime(DateTime dateTime)
        {
            dateTime = dateTime.ToUniversalTime();
            TimeSpan timeSpan = dateTime - new DateTime(1858, 11, 17, 0, 0, 0, DateTimeKind.Utc);

            return timeSpan.TotalDays;
        }

        public static DateTime FromUnixTime(double mjd)
        {
            // This epoch has Unspecified kind, so the returned DateTime is not marked as UTC.
            DateTime dateTime = new DateTime(1858, 11, 17, 0, 0, 0);
            return dateTime.AddDays(mjd);
        }
    }

}
