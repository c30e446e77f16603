/*
 * String extension helpers for clamped substrings, character tests, MAC address text and compact
 * digit-only date and time text. MacAddrToBytes builds on MacAddrToPhysicalAddress, which rewrites
 * colon and bare-hex forms into dash form before PhysicalAddress.Parse. The date methods split
 * fixed-position yyyyMMdd, HHmmss and yyyyMMddHHmmss text. ParseDate and ParseHL7Date rejoin these
 * pieces with separators from Util.DataAccess before DateTime.TryParse. Failures are reported in
 * different ways: null, DateTime.MinValue, an empty string, the unchanged input, or a false
 * return.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace System
{
    public static class StringExtensions
    {
        /// <summary>
        /// Trims the length so the slice stops at the end of the string, e.g. "ABCDE" with start 3
        /// and length 5 gives a length of 2 and returns "DE". A start beyond the string's length
        /// gives a negative length, and Substring then throws.
        /// </summary>
        public static string FriendlySubstring(this string strInput, int iStart, int iLen)
        {
            int iSubLen;

            if ((iStart + iLen) > strInput.Length)
            {
                iSubLen = strInput.Length - iStart;
            }
            else
            {
                iSubLen = iLen;
            }

            return strInput.Substring(iStart, iSubLen);
        }

        public static bool IsEmptyOrBlank(this string strInput)
        {
            return string.IsNullOrWhiteSpace(strInput);
        }

        public static string ReplaceString(this string strInput, string strOld, string strNew)
        {
            return strInput.Replace(strOld, strNew);
        }

        public static bool IsNumeric(this string strInput)
        {
            // Returns true when every character is numeric; "12ab" gives false and an empty string
            // gives false. char.IsNumber also accepts Unicode numerics that are not decimal digits.
            return strInput.Length > 0 && strInput.All(char.IsNumber);
        }

        /// <summary>
        /// Stops at the first character for which char.IsDigit holds, so "ab3" returns true at
        /// index 2. An empty string returns false. Unlike IsNumeric, this uses decimal digits only.
        /// </summary>
        public static bool ContainsDigit(this string strInput)
        {
            string strInternalInput = strInput;
            for (int i = 0; i < strInternalInput.Length; i++)
            {
                if (char.IsDigit(strInternalInput[i]))
                {
                    return true;
                }
            }

            return false;
        }

        // Convert a MAC address string into a PhysicalAddress object
        public static PhysicalAddress MacAddrToPhysicalAddress(this string mac)
        {
            // Only lengths 12 (bare hex) and 17 (separated) pass the next check. Any other length
            // also returns null, not an exception.
            if (string.IsNullOrEmpty(mac))
            {
                return null; // Return null if the input string is empty or null
            }

            // Ensure the MAC address has a valid length (either 12 chars or 17 chars with colons)
            if (mac.Length != 12 && mac.Length != 17)
            {
                return null;
            }

            // Colon format (AA:BB:CC:DD:EE:FF) is turned into dash format
            if (mac.Contains(":"))
            {
                mac = mac.Replace(':', '-'); // Convert colon format to dash format
            }
            else if (mac.Length == 12) // Convert raw format (AABBCCDDEEFF) to (AA-BB-CC-DD-EE-FF)
            {
                // A 12-character string that already contains a dash is passed through as is.
                if (!mac.Contains("-"))
                {
                    // Inserts a dash after every two characters, so "AABBCCDDEEFF" becomes
                    // "AA-BB-CC-DD-EE-FF".
                    string[] parts = new string[11];
                    parts[0] = mac.Substring(0, 2);
                    parts[1] = "-";
                    parts[2] = mac.Substring(2, 2);
                    parts[3] = "-";
                    parts[4] = mac.Substring(4, 2);
                    parts[5] = "-";
                    parts[6] = mac.Substring(6, 2);
                    parts[7] = "-";
                    parts[8] = mac.Substring(8, 2);
                    parts[9] = "-";
                    parts[10] = mac.Substring(10, 2);
                    mac = String.Concat(parts);
                }
            }

            // Text of the right length but with non-hex characters makes Parse throw rather than
            // return null.
            return PhysicalAddress.Parse(mac); // Convert to PhysicalAddress
        }

        // Convert a MAC address string into a byte array
        public static byte[] MacAddrToBytes(this string mac)
        {
            PhysicalAddress address = mac.MacAddrToPhysicalAddress();
            // A null from the conversion is passed on as null, so callers must check for it before
            // using the bytes.
            return address != null ? address.GetAddressBytes() : null; // Return byte array if conversion is successful
        }
        public static string FormatDate(this string strDate)
        {
            string strOutDate;
            try
            {
                // Input is read as yyyyMMdd and rendered with ToShortDateString in the current
                // culture. Any other length yields an empty string.
                if (strDate.Length == 8)
                {
                    string strYear = strDate.Substring(0, 4);
                    string strMonth = strDate.Substring(4, 2);
                    string strDay = strDate.Substring(6, 2);

                    DateTime dtDate = new DateTime(Convert.ToInt32(strYear), Convert.ToInt32(strMonth), Convert.ToInt32(strDay));

                    strOutDate = dtDate.ToShortDateString();
                }
                else
                {
                    strOutDate = string.Empty;
                }
            }
            catch (Exception)
            {
                // Non-numeric parts or an impossible date, such as month 13, end here and return
                // the input text unchanged.
                strOutDate = strDate;
            }

            return strOutDate;
        }

        /// <summary>
        /// The date and time the text names (invariant culture), or DateTime.MinValue when it
        /// names none.
        /// </summary>
        public static DateTime SafeParseAndConvertToDateTime(this string strDate)
        {
            DateTime dt;
            return DateTime.TryParse(strDate, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dt) ? dt : DateTime.MinValue;
        }

        /// <summary>
        /// Returns DateTime.MinValue for a date not 8 characters long and for any parse or range
        /// error, which the empty catch swallows. An error in the time part discards the date as
        /// well.
        /// </summary>
        public static DateTime FormatDateTime(this string strDate, string strTime = "")
        {
            DateTime dt = DateTime.MinValue;

            if (strDate.Length != 8)
            {
                return dt;
            }

            try
            {
                string strYear = strDate.Substring(0, 4);
                string strMonth = strDate.Substring(4, 2);
                string strDay = strDate.Substring(6, 2);

                if (string.IsNullOrEmpty(strTime))
                {
                    dt = new DateTime(Convert.ToInt32(strYear), Convert.ToInt32(strMonth), Convert.ToInt32(strDay));
                }
                else
                {
                    string strHour = string.Empty;
                    string strMinute = string.Empty;
                    string strSecond = string.Empty;

                    // A 6- or 7-character time is read as HHmmss, with a seventh character
                    // ignored. A 4- or 5-character time is read as HHmm with seconds 0, e.g.
                    // "1430" becomes 14:30:00.
                    if (strTime.Length == 6)
                    {
                        strHour = strTime.Substring(0, 2);
                        strMinute = strTime.Substring(2, 2);
                        strSecond = strTime.Substring(4, 2);
                    }
                    else if (strTime.Length == 7)
                    {
                        strHour = strTime.Substring(0, 2);
                        strMinute = strTime.Substring(2, 2);
                        strSecond = strTime.Substring(4, 2);
                    }
                    else if (strTime.Length == 4)
                    {
                        strHour = strTime.Substring(0, 2);
                        strMinute = strTime.Substring(2, 2);
                        strSecond = "0";
                    }
                    else if (strTime.Length == 5)
                    {
                        strHour = strTime.Substring(0, 2);
                        strMinute = strTime.Substring(2, 2);
                        strSecond = "0";
                    }

                    if (!string.IsNullOrEmpty(strHour) && !string.IsNullOrEmpty(strMinute) && !string.IsNullOrEmpty(strSecond))
                    {
                        dt = new DateTime(
                            Convert.ToInt32(strYear),
                            Convert.ToInt32(strMonth),
                            Convert.ToInt32(strDay),
                            Convert.ToInt32(strHour),
                            Convert.ToInt32(strMinute),
                            Convert.ToInt32(strSecond)
                        );
                    }
                    else
                    {
                        // Reached when the time length is not 4 to 7, since the three parts then
                        // stay empty and the time is dropped.
                        dt = new DateTime(Convert.ToInt32(strYear), Convert.ToInt32(strMonth), Convert.ToInt32(strDay));
                    }
                }
            }
            catch (Exception)
            {
            }

            return dt;
        }

        /// <summary>
        /// Returns true only if DateTime.TryParse in the current culture succeeds. The 1999-12-31
        /// default survives only when no parse is tried. A failed TryParse sets dtOut to
        /// DateTime.MinValue.
        /// </summary>
        public static bool ParseDate(this string strInputDate, out DateTime dtOut)
        {
            bool bParsedDate = false;
            dtOut = new DateTime(1999, 12, 31);
            // The separator is inserted into compact input so that TryParse sees separated year,
            // month and day.
            string strSepPat = Util.DataAccess.GetDateSeparator(Util.DataAccess.GetLocaleShortDateFormat());
            string strOutDateStr;
            // Eight characters are read as yyyyMMdd and rebuilt as year, separator, month,
            // separator, day.
            if (strInputDate.Length == 8)
            {
                string[] arrTmp = new string[5];
                arrTmp[0] = strInputDate.Substring(0, 4);
                arrTmp[1] = strSepPat;
                arrTmp[2] = strInputDate.Substring(4, 2);
                arrTmp[3] = strSepPat;
                arrTmp[4] = strInputDate.Substring(6, 2);

                strOutDateStr = String.Concat(arrTmp);
            }
            else if (strInputDate.Contains(strSepPat))
            {
                strOutDateStr = strInputDate;
            }
            else
            {
                strOutDateStr = string.Empty;
            }

            if (!string.IsNullOrEmpty(strOutDateStr))
            {
                bParsedDate = DateTime.TryParse(strOutDateStr, out dtOut);
            }

            return bParsedDate;
        }

        /// <summary>
        /// Accepts only 14 characters laid out as yyyyMMddHHmmss. Any other length returns false
        /// with dtOut left at the 1999-12-31 default.
        /// </summary>
        public static bool ParseHL7Date(this string strInputDate, out DateTime dtOut)
        {
            bool bParsedDate = false;
            dtOut = new DateTime(1999, 12, 31);
            string strSepPat = Util.DataAccess.GetDateSeparator(Util.DataAccess.GetLocaleShortDateFormat());
            string strTimeSepPat = Util.DataAccess.GetTimeSeparator(Util.DataAccess.GetLocaleShortTimeFormat());
            string strOutDateStr;

            if (strInputDate.Length == 14)
            {
                // Rebuilds the text as date parts joined by the date separator, a space, then time
                // parts joined by the time separator, ready for TryParse.
                string[] arrTmp = new string[11];
                arrTmp[0] = strInputDate.Substring(0, 4);
                arrTmp[1] = strSepPat;
                arrTmp[2] = strInputDate.Substring(4, 2);
                arrTmp[3] = strSepPat;
                arrTmp[4] = strInputDate.Substring(6, 2);
                arrTmp[5] = " ";
                arrTmp[6] = strInputDate.Substring(8, 2);
                arrTmp[7] = strTimeSepPat;
                arrTmp[8] = strInputDate.Substring(10, 2);
                arrTmp[9] = strTimeSepPat;
                arrTmp[10] = strInputDate.Substring(12, 2);

                strOutDateStr = String.Concat(arrTmp);
            }
            else
            {
                strOutDateStr = string.Empty;
            }

            if (!string.IsNullOrEmpty(strOutDateStr))
            {
                // Parses with the current culture, so the year-first order built above must be one
                // that culture's parser accepts.
                bParsedDate = DateTime.TryParse(strOutDateStr, out dtOut);
            }

            return bParsedDate;
        }
    }
}
