/*
 * Row shape for a buffered HL7 log event: its position, time, general and HL7-specific event
 * types, short and full message, the full message without PHI, and exception text.
 */
using System;

namespace PelvoNo.Model
{
    using System;

    public class hl7errorlogbuffer
    {
        public long LogNo { get; set; }
        public long Position { get; set; }
        public System.DateTime EventTime { get; set; }
        public sbyte EventType { get; set; }
        public sbyte HL7EventType { get; set; }
        public string ShortMessage { get; set; }
        public string FullMessage { get; set; }
        public string FullMessageNoPHI { get; set; }
        public string Exception { get; set; }
    }
}
