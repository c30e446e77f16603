using System.Globalization;
using System.Linq;

namespace Util
{
    /// <summary>
    /// The date and time formats of the current culture, and the separators they use.
    /// </summary>
    public static class DataAccess
    {
        public static string GetLocaleShortDateFormat()
        {
            return CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
        }

        public static string GetLocaleShortTimeFormat()
        {
            return CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
        }

        /// <summary>
        /// The characters between the first two fields of a date format: "/" for "M/d/yyyy".
        /// </summary>
        public static string GetDateSeparator(string strFormat)
        {
            return Separator(strFormat);
        }

        /// <summary>
        /// The characters between the first two fields of a time format: ":" for "h:mm tt".
        /// </summary>
        public static string GetTimeSeparator(string strFormat)
        {
            return Separator(strFormat);
        }

        static string Separator(string strFormat)
        {
            string rest = new string(strFormat.SkipWhile(char.IsLetter).ToArray());
            return new string(rest.TakeWhile(c => !char.IsLetter(c)).ToArray());
        }
    }
}
