/*
 * Declares two plain data classes with public auto-properties and no logic, one describing image
 * records and one holding log buffer entries; nothing here validates, links or orders their
 * values.
 */
using System;

namespace PelvoNo.Model
{
	public class image
	{
		public int IntImaID { get; set; }

		public string ImaInstID { get; set; }

		/// <summary>
		/// Nullable, unlike IntImaID, so this value can be left unset instead of defaulting to 0.
		/// </summary>
		public int? IntSerID { get; set; }

		public string SOPClassID { get; set; }

		public int ImaNum { get; set; }

		public int? ImaIndex { get; set; }

		public int FileSizeKB { get; set; }

		public string Path { get; set; }

		public string SendingAE { get; set; }

		/// <summary>
		/// The insert moment is split into an int date and a double time, not a DateTime.
		/// </summary>
		public int InsertDate { get; set; }

		public double InsertTime { get; set; }

		public bool? ImaHidden { get; set; }

		public bool? Exported { get; set; }

		public bool? Archived { get; set; }

		public bool? ThumbCreated { get; set; }

		public bool? IsCine { get; set; }

		public int? CineDuration { get; set; }

		public bool? Encrypted { get; set; }

		public bool? Converted { get; set; }
	}

	public class hl7logbuffer
	{
		public long LogNo { get; set; }

		public long Position { get; set; }

		/// <summary>
		/// Unlike image, this class keeps its timestamp as a single DateTime.
		/// </summary>
		public DateTime EventTime { get; set; }

		public sbyte EventType { get; set; }

		public sbyte HL7EventType { get; set; }

		public string ShortMessage { get; set; }

		public string FullMessage { get; set; }

		public string FullMessageNoPHI { get; set; }

		public string Exception { get; set; }
	}
}
