using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelvoNo
{
    /// <summary>
    /// A worklist field that is shown and posted to the Obmelor agent: its worklist field (-1 for
    /// none), the agent's field, the column, its width and an XPath into the column's XML.
    /// </summary>
    public class DemographicDisplayItem
    {
        public int m_iWorklistField = -1;
        public long iFieldObmelorTarget;
        public int iFieldLength;
        public string sField = string.Empty;
        public string sXPath = string.Empty;
    }

    /// <summary>
    /// How a worklist value becomes the posted text (width, column, XPath), and why it was refused
    /// (RF, empty when it was not).
    /// </summary>
    public class DataTransformInfo
    {
        public int Width;
        public string Format = string.Empty;
        public string GetXPath = string.Empty;
        public string RF = string.Empty;
    }

    /// <summary>
    /// A question of the worklist that the practice manages: its worklist field and its answer.
    /// </summary>
    public class ManagedQuestion
    {
        public long aivs_wl_field_tag;
        public string aivs_wl_field_value;
    }

    public static class Struct
    {
        /// <summary>
        /// The text of a column of the row; null when the row has no such column or no value.
        /// </summary>
        public static string FormatMessageString(DataRow row, string strColumn)
        {
            return row.Table.Columns.Contains(strColumn) && !row.IsNull(strColumn) ? Convert.ToString(row[strColumn], CultureInfo.InvariantCulture) : null;
        }
    }

    /// <summary>
    /// Reads a study of the worklist and packs what is posted of it to the Obmelor agent.
    /// </summary>
    public static class WLTools
    {
        public const string sTABLE = Constants.ObmelorMDPAgent.ActiveArea;

        /// <summary>
        /// The rows of the study in the table area of the database (a table-name prefix).
        /// </summary>
        public static DataRow[] GetOneStudy(Database.DBUtils db, string strIntStuID, string area, string database)
        {
            var ds = new DataSet();
            using (MySqlConnection conn = db.GetMySqlConnection())
            using (var cmd = new MySqlCommand(string.Format("SELECT * FROM {0}{1} WHERE {2}=@IntStuID", database, area, Constants.ColumnNames.Pacs.IntStuID), conn))
            using (var adapter = new MySqlDataAdapter(cmd))
            {
                cmd.Parameters.AddWithValue("@IntStuID", strIntStuID);
                adapter.Fill(ds);
            }
            return ds.Tables[0].Select();
        }

        /// <summary>
        /// The value of the item's column, the node its XPath selects when it has one, cut to its
        /// width; empty, with the reason in DTI.RF, when the column or node is not there.
        /// </summary>
        public static string GetDataFromWorklist(DataRow row, DemographicDisplayItem item, string area, DataTransformInfo DTI)
        {
            string value = Struct.FormatMessageString(row, DTI.Format);
            if (value == null)
            {
                DTI.RF = "No value of " + DTI.Format + " in " + area;
                return string.Empty;
            }
            if (!string.IsNullOrEmpty(DTI.GetXPath))
            {
                XElement node = XDocument.Parse(value).XPathSelectElement(DTI.GetXPath);
                if (node == null)
                {
                    DTI.RF = "No " + DTI.GetXPath + " in " + DTI.Format;
                    return string.Empty;
                }
                value = node.Value;
            }
            return DTI.Width > 0 && value.Length > DTI.Width ? value.Substring(0, DTI.Width) : value;
        }

        /// <summary>
        /// The value of the column named as the provider field; empty when there is none.
        /// </summary>
        public static string GetField(DataRow row, Cloud.ObmelorMDPAgentBase.WLProvider field, string table)
        {
            return Struct.FormatMessageString(row, field.ToString()) ?? string.Empty;
        }

        /// <summary>
        /// The answered questions of the row: each labelled field whose column holds a value.
        /// </summary>
        public static IEnumerable<ManagedQuestion> GetManagedQuestions(DataRow row, Action<string> log)
        {
            foreach (KeyValuePair<int, string> question in Constants.ObmelorMDPAgent.Lookups.htWLFieldIDToQuestionLabel)
            {
                string answer = Struct.FormatMessageString(row, question.Value);
                if (!string.IsNullOrEmpty(answer))
                {
                    log(question.Value + " answered.");
                    yield return new ManagedQuestion { aivs_wl_field_tag = question.Key, aivs_wl_field_value = answer };
                }
            }
        }

        /// <summary>
        /// The JSON posted for the study: its id and its fields by agent field. A field already
        /// given keeps its first value, and each later one is handed to onSuppressed.
        /// </summary>
        public static string PackJSON(List<(long iDestObmelorField, object oFieldValue)> fields, DataRow row,
            Action<string, string, long, object> onSuppressed, Action<string> log)
        {
            var packed = new JObject();
            foreach ((long code, object value) in fields)
            {
                string key = code.ToString(CultureInfo.InvariantCulture);
                if (packed.ContainsKey(key))
                {
                    onSuppressed(packed.ToString(Formatting.None), key, code, value);
                    continue;
                }
                packed[key] = JToken.FromObject(value);
            }
            var json = new JObject
            {
                ["studyid"] = Struct.FormatMessageString(row, Constants.ColumnNames.Pacs.IntStuID),
                ["fields"] = packed
            }.ToString(Formatting.None);
            log(json);
            return json;
        }
    }

    public static class NetUtils
    {
        /// <summary>
        /// The media type and text of an HTTP body, unpacked when its encoding is gzip or deflate
        /// and read in the charset of the media type (UTF-8 when it names none).
        /// </summary>
        public static async Task<(string mimeType, string text)> ReadHttpContent(byte[] content, string mimeType, ICollection<string> contentEncoding)
        {
            string charset = null;
            if (!string.IsNullOrEmpty(mimeType) && mimeType.Contains(";"))
            {
                charset = mimeType.Split(';').Select(p => p.Trim()).Where(p => p.StartsWith("charset=", StringComparison.OrdinalIgnoreCase)).Select(p => p.Substring(8).Trim('"')).FirstOrDefault();
                mimeType = mimeType.Split(';')[0].Trim();
            }
            Stream body = new MemoryStream(content);
            foreach (string encoding in (contentEncoding ?? new string[0]).Reverse())
            {
                if (encoding.Equals("gzip", StringComparison.OrdinalIgnoreCase))
                    body = new GZipStream(body, CompressionMode.Decompress);
                else if (encoding.Equals("deflate", StringComparison.OrdinalIgnoreCase))
                    body = new DeflateStream(body, CompressionMode.Decompress);
            }
            using (var reader = new StreamReader(body, charset == null ? Encoding.UTF8 : Encoding.GetEncoding(charset)))
            {
                return (mimeType, await reader.ReadToEndAsync());
            }
        }

        /// <summary>
        /// As above, with the media type and encodings read from the text of the content headers.
        /// </summary>
        public static Task<(string mimeType, string text)> ReadHttpContent(byte[] content, string headers)
        {
            string mimeType = null;
            var encodings = new List<string>();
            foreach (string line in (headers ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon <= 0)
                    continue;
                string name = line.Substring(0, colon).Trim(), value = line.Substring(colon + 1).Trim();
                if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    mimeType = value;
                else if (name.Equals("Content-Encoding", StringComparison.OrdinalIgnoreCase))
                    encodings.AddRange(value.Split(',').Select(e => e.Trim()));
            }
            return ReadHttpContent(content, mimeType, encodings);
        }
    }

    /// <summary>
    /// Sends a request again while its answer asks for that, up to a number of tries: each call
    /// of JanRetry sends once; a failure is handed to onFailure, and an answer that still asks to
    /// be sent again after the last try becomes a temporary failure.
    /// </summary>
    public class ResponseRetryWait<T> where T : ObmelorMDPAgentRet
    {
        readonly int m_MaxTries;
        readonly Action<int, T> m_OnFailure;
        int m_Tries;

        public ResponseRetryWait(int maxTries, Action<int, T> onFailure)
        {
            m_MaxTries = maxTries;
            m_OnFailure = onFailure;
        }

        /// <summary>
        /// The request that each try sends.
        /// </summary>
        public Func<Task<T>> Request;

        public async Task<T> JanRetry()
        {
            T ret = await Request();
            m_Tries++;
            if (ret.m_FailCode == (int)ObmelorMDPAgentRet.FailCode.Unnecessary && m_Tries >= m_MaxTries)
            {
                ret.m_FailCode = (int)ObmelorAPIFailCode.TemporaryFailure;
            }
            if (ret.m_FailCode != (int)ObmelorMDPAgentRet.FailCode.Successful)
            {
                m_OnFailure(ret.m_FailCode, ret);
            }
            return ret;
        }
    }
}

namespace PelvoNo.Cloud
{
    public static class ObmelorMDPAgentBase
    {
        /// <summary>
        /// The worklist fields of a provider and of the report; each is also its agent field.
        /// </summary>
        public enum WLProvider
        {
            providerName = 1,
            providerFirstName = 2,
            report = 3
        }

        /// <summary>
        /// The column of a study's date.
        /// </summary>
        public const string Generic_StudyDate = Tables.StudyDBTableInfos.strColName_StuDate;

        /// <summary>
        /// The date of the row's column (MinValue when it has none), and in iField the agent
        /// field that an ordering provider's name is posted in.
        /// </summary>
        public static DateTime RetrieveDate(DataRow row, out long iField, string table, string column)
        {
            iField = (long)WLProvider.providerFirstName;
            DateTime dt;
            return DateTime.TryParse(Struct.FormatMessageString(row, column), CultureInfo.InvariantCulture, DateTimeStyles.None, out dt) ? dt : DateTime.MinValue;
        }

        /// <summary>
        /// The date as the agent takes it (MM/dd/yyyy HH:mm:ss); strDefault for a date not set.
        /// </summary>
        public static string GetPostDateString(ref DateTime dt, string strDefault)
        {
            return dt == DateTime.MinValue ? strDefault : dt.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
