using System;

namespace PelvoNo
{
    public static class StringHelpers
    {
        /// <summary>
        /// The non-empty parts, joined by " - ".
        /// </summary>
        public static string CreateMultiPartString(params string[] parts)
        {
            return string.Join(" - ", Array.FindAll(parts, p => !string.IsNullOrEmpty(p)));
        }

        /// <summary>
        /// The exception's message followed by those of its inner exceptions.
        /// </summary>
        public static string GetExceptionDetailsString(Exception ex)
        {
            string details = ex.Message;
            for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                details += Environment.NewLine + inner.Message;
            return details;
        }

        /// <summary>
        /// The text without its spaces and dots, as provider names are matched.
        /// </summary>
        public static string Clean(this string str)
        {
            return str.Replace(" ", string.Empty).Replace(".", string.Empty).Trim();
        }

        /// <summary>
        /// The character at that place of the text.
        /// </summary>
        public static char CheckIfNumericFirstCharOffset(this string str, int iOffset)
        {
            return str[iOffset];
        }

        /// <summary>
        /// The text of a database field, null for a missing value or NULL (its callers test IsNothing).
        /// </summary>
        public static string GetStringFromDbField(object field, bool bTrim)
        {
            string text = field == null || field is DBNull ? null : Convert.ToString(field);
            return bTrim ? text?.Trim() : text;
        }
    }
}
