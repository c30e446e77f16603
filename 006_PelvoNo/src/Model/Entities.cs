/*
 * Plain property bags with no behaviour. There are five worklist shapes, each an int number and a
 * name, with the patient shape adding ID, birth date, sex and weight. There are also three log
 * shapes with the same nine properties.
 */
using System;

namespace PelvoNo.Model
{
    // The entities of dicomimagesEntities that no part held: the worklist look-up lists, in the shape
    // of the worklist web app's model, and the service log, its buffer and its error buffer, in the
    // shape of the other log buffers.

    public class wlpatient
    {
        public int PatNo { get; set; }
        public string PatID { get; set; }
        public string PatName { get; set; }
        /// <summary>
        /// Nullable, so null is distinct from DateTime.MinValue, as PatWeight's null is distinct
        /// from 0.
        /// </summary>
        public Nullable<DateTime> PatBirthDate { get; set; }
        public string PatSex { get; set; }
        public Nullable<decimal> PatWeight { get; set; }
    }

    public class wlperformingphysician
    {
        public int PerfNo { get; set; }
        public string PerformingPhysicianName { get; set; }
    }

    public class wlproceduredescription
    {
        public int ProcDescNo { get; set; }
        public string ProcedureDescriptionName { get; set; }
    }

    public class wlprocedurelocation
    {
        public int ProcLocNo { get; set; }
        public string ProcedureLocationName { get; set; }
    }

    public class wlprocedurereason
    {
        public int ProcReasonNo { get; set; }
        public string ProcedureReasonName { get; set; }
    }

    /// <summary>
    /// log, servicelogbuffer and serviceerrorlogbuffer share no base type or interface, so moving
    /// an entry between them means copying each of the nine properties by hand.
    /// </summary>
    public class log
    {
        public long LogNo { get; set; }
        public long Position { get; set; }
        public DateTime EventTime { get; set; }
        /// <summary>
        /// Both event types are signed bytes, so every code must lie between -128 and 127.
        /// </summary>
        public sbyte EventType { get; set; }
        public sbyte ServiceEventType { get; set; }
        public string ShortMessage { get; set; }
        /// <summary>
        /// FullMessage and FullMessageNoPHI are separate strings; setting one leaves the other as
        /// it was.
        /// </summary>
        public string FullMessage { get; set; }
        public string FullMessageNoPHI { get; set; }
        public string Exception { get; set; }
    }

    public class servicelogbuffer
    {
        public long LogNo { get; set; }
        public long Position { get; set; }
        public DateTime EventTime { get; set; }
        public sbyte EventType { get; set; }
        public sbyte ServiceEventType { get; set; }
        public string ShortMessage { get; set; }
        public string FullMessage { get; set; }
        public string FullMessageNoPHI { get; set; }
        public string Exception { get; set; }
    }

    /// <summary>
    /// Same nine properties as log and servicelogbuffer, kept as a type of its own.
    /// </summary>
    public class serviceerrorlogbuffer
    {
        public long LogNo { get; set; }
        public long Position { get; set; }
        public DateTime EventTime { get; set; }
        public sbyte EventType { get; set; }
        public sbyte ServiceEventType { get; set; }
        public string ShortMessage { get; set; }
        public string FullMessage { get; set; }
        public string FullMessageNoPHI { get; set; }
        public string Exception { get; set; }
    }
}
