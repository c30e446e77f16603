/*
 * Holds log lines in memory and renders them as tab-separated text, with a switch that prints each
 * line's privacy-safe text instead of its full text. MomLog is an ordered list of MomLogLine
 * values, and AsString joins each line's Print output with a newline after each. A line whose Time
 * is left at DateTime.MinValue prints without a timestamp, and Title and Ex are stored but never
 * printed.
 */
using System;
using System.Collections.Generic;


namespace PelvoNo.Logging {
    public class MomLog {
        public readonly List<MomLogLine> Lines = new List<MomLogLine>();

        public MomLog() { }

        public void Add(MomLogLine newLine) {
            Lines.Add(newLine);
        }

        public void Clear() {
            Lines.Clear();
        }

        /// <summary>
        /// With an empty list the result is an empty string; noPHI is passed to every line, so the
        /// whole output uses one kind of text.
        /// </summary>
        public string AsString(bool noPHI = false) {
            string rtn = string.Empty;
            foreach (MomLogLine li in Lines) {
                rtn = rtn + li.Print(noPHI) + Environment.NewLine;
            }
            return rtn;
        }
    }

    public struct MomLogLine {
        public DateTime Time;
        public LogLevel Level;
        public string Text;
        public string TextNoPHI;   //Text with PHI removed for privacy logging
        public string Title;
        public Exception Ex;

        // Constructors:
        public MomLogLine(LogLevel inp_Lvl, string inp_Text, string inp_TextNoPHI, Exception inp_Ex = null) {
            Time = DateTime.MinValue;
            Level = inp_Lvl;
            Text = inp_Text;
            TextNoPHI = inp_TextNoPHI;
            Title = string.Empty;
            Ex = inp_Ex;
        }
        public MomLogLine(DateTime inp_DT, LogLevel inp_Lvl, string inp_Text, string inp_TextNoPHI, Exception inp_Ex = null) {
            Time = inp_DT;
            Level = inp_Lvl;
            Text = inp_Text;
            TextNoPHI = inp_TextNoPHI;
            Title = string.Empty;
            Ex = inp_Ex;
        }
        public MomLogLine(LogLevel inp_Lvl, string inp_Text, string inp_TextNoPHI, string inp_Title = "", Exception inp_Ex = null) {
            Time = DateTime.MinValue;
            Level = inp_Lvl;
            Text = inp_Text;
            TextNoPHI = inp_TextNoPHI;
            Title = inp_Title;
            Ex = inp_Ex;
        }
        public MomLogLine(DateTime inp_DT, LogLevel inp_Lvl, string inp_Text, string inp_TextNoPHI, string inp_Title = "", Exception inp_Ex = null) {
            Time = inp_DT;
            Level = inp_Lvl;
            Text = inp_Text;
            TextNoPHI = inp_TextNoPHI;
            Title = inp_Title;
            Ex = inp_Ex;
        }

        public static MomLogLine Create(LogLevel lvl, string logEntry, string logEntryNoPHI) {
            // Passing string.Empty as the fifth argument selects the constructor that takes a
            // title, since a string cannot bind to the Exception parameter.
            return new MomLogLine(DateTime.Now, lvl, logEntry, logEntryNoPHI, string.Empty);
        }
        public static MomLogLine Create(LogLevel lvl, string logEntry, string logEntryNoPHI, string titl, Exception ex = null) {
            return new MomLogLine(DateTime.Now, lvl, logEntry, logEntryNoPHI, titl, ex);
        }
        public static MomLogLine Create(DateTime timeStamp, LogLevel lvl, string logEntry, string logEntryNoPHI, string titl, Exception ex = null) {
            return new MomLogLine(timeStamp, lvl, logEntry, logEntryNoPHI, titl, ex);
        }

        public string Print(bool noPHI = false) {
            string rtn = string.Empty;
            // Example: a line with a time set, a level and text "abc" prints as the time in the
            // current culture, a tab, the level name, a tab, then "abc", with no trailing tab or
            // newline.
            if (Time != DateTime.MinValue) rtn = rtn + Time.ToString(System.Globalization.CultureInfo.CurrentCulture) + "\t";
            rtn = rtn + Level.ToString() + "\t";
            if (noPHI)
                rtn = rtn + TextNoPHI;
            else
                rtn = rtn + Text;
            return rtn;
        }

        public override bool Equals(object obj) {
            if (obj != null) {
                MomLogLine rhs = (MomLogLine)obj;
                // Ex is left out of equality, so two lines that differ only in their exception
                // compare equal; GetHashCode hashes the same five fields, so equal lines hash
                // alike.
                bool rtn = Time == rhs.Time && Level == rhs.Level;
                if (rtn) rtn = Text == rhs.Text;
                if (rtn) rtn = TextNoPHI == rhs.TextNoPHI;
                if (rtn) rtn = Title == rhs.Title;
                return rtn; 
            }
            return false;
        }
        public override int GetHashCode() {
            return (Time, Level, Text, TextNoPHI, Title).GetHashCode();
        }
        /// <summary>
        /// The operators forward to Equals, so == compares field values rather than any reference.
        /// </summary>
        public static bool operator ==(MomLogLine left, MomLogLine right) => left.Equals(right);
        public static bool operator !=(MomLogLine left, MomLogLine right) => !(left == right);
    }

}
