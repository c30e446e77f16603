using System;

namespace PelvoNo
{
    public static class TimeUtilities
    {
        /// <summary>
        /// The time now in US Central time (the log's time zone), by the time zone's IANA or
        /// Windows name.
        /// </summary>
        public static DateTime GetCurrentTimeInCentral()
        {
            TimeZoneInfo central;
            try
            {
                central = TimeZoneInfo.FindSystemTimeZoneById("America/Chicago");
            }
            catch (TimeZoneNotFoundException)
            {
                central = TimeZoneInfo.FindSystemTimeZoneById("Central Standard Time");
            }
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, central);
        }
    }
}
