using System;
using System.Collections.Specialized;
using System.Net;
using System.Web;

namespace PelvoNo
{
    public static class StringUtils
    {
        public const string
            MYSQL_CONNECT_FAILED = "Could not connect to the MySQL server.",
            SQL_INDEX_ADD_FAILED = "Adding the index {0} failed{1}{2}",
            SQL_INDEX_DROP_FAILED = "Dropping the index {0} failed{1}{2}";

        /// <summary>
        /// Up to iLength characters from iStart; fewer at the end of the string.
        /// </summary>
        public static string SubstringFrom(string strInput, int iStart, int iLength)
        {
            return strInput.FriendlySubstring(iStart, iLength);
        }

        public static string Concat(string str0, string str1)
        {
            return string.Concat(str0, str1);
        }
    }

    /// <summary>
    /// Calls a web service URL and returns its answer as text.
    /// </summary>
    public static class UrlStreamReader
    {
        /// <summary>
        /// The query values go into the URL; form values, if any, are posted. An empty string
        /// when the service can't be reached or answers with an error.
        /// </summary>
        public static string ExecuteUrl(string strUrl, NameValueCollection nvcQuery, NameValueCollection nvcParams = null)
        {
            var builder = new UriBuilder(strUrl);
            var query = HttpUtility.ParseQueryString(builder.Query);
            query.Add(nvcQuery);
            builder.Query = query.ToString();
            try
            {
                using (var client = new WebClient())
                {
                    if (nvcParams == null)
                        return client.DownloadString(builder.Uri);
                    return client.Encoding.GetString(client.UploadValues(builder.Uri, nvcParams));
                }
            }
            catch (WebException)
            {
                return string.Empty;
            }
        }
    }

    public static class SystemTools
    {
        /// <summary>
        /// Web requests of the licence keep the system's certificate policy: no callback of their
        /// own replaces it.
        /// </summary>
        public static void CertPolicyProviders(object sender, HttpWebRequest request)
        {
            request.ServerCertificateValidationCallback = null;
        }
    }
}
