// Stand-in for DICOMSharp's data model (DICOMSharp.Data and its Elements, Tags, Dictionary, Logging
// and Util namespaces), written from the calls of PelvoNo and the DICOM service. A file is parsed by
// the fo-dicom stand-in's Part 10 reader and turned into DICOMSharp's shape: a dictionary of elements
// by tag, each with its value, and sequences as lists of items whose elements know the item that owns
// them; a data set is written back as a Part 10 file the same way. The network side is in Network.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DICOMSharp.Data.Elements;
using DICOMSharp.Logging;

namespace DICOMSharp.Logging
{
	/// <summary>
	/// Receives the messages of parsing.
	/// </summary>
	public interface ILogger
	{
		void Log(string message);
	}

	/// <summary>
	/// The levels of a message; INFORMATIONAL and EXCEPTION are INFO and ERROR under the names
	/// that the service's log writer reads.
	/// </summary>
	public enum LogLevel
	{
		VERBOSE,
		INFO,
		WARNING,
		ERROR,
		INFORMATIONAL = INFO,
		EXCEPTION = ERROR,
		DEBUG,
		FATAL
	}

	/// <summary>
	/// A logger whose messages go to the handlers of LoggedMessage.
	/// </summary>
	public class SubscribableListener : ILogger
	{
		public delegate void LoggedMessageHandler(LogLevel level, string message);

		public event LoggedMessageHandler LoggedMessage;

		public void eventListHandler(LogLevel level, string message)
		{
			LoggedMessage?.Invoke(level, message);
		}

		public void Log(string message)
		{
			eventListHandler(LogLevel.INFO, message);
		}
	}
}

namespace DICOMSharp.Data.Elements
{
	/// <summary>
	/// The value of an element: its bytes (a byte[] where one is wanted), its text (ToString), or
	/// for a sequence its items (by an explicit cast to List&lt;SQItem&gt;).
	/// </summary>
	public sealed class ElementData
	{
		readonly byte[] _Bytes;
		readonly List<SQItem> _Items;

		internal ElementData(byte[] bytes) { _Bytes = bytes; }
		internal ElementData(List<SQItem> items) { _Items = items; }

		public static implicit operator byte[](ElementData data) => data._Bytes ?? new byte[0];

		public static explicit operator List<SQItem>(ElementData data) => data._Items ?? throw new InvalidCastException("The element is not a sequence.");

		public static explicit operator string(ElementData data) => data.ToString();

		public override string ToString() => _Items != null ? string.Empty : Encoding.UTF8.GetString(_Bytes).TrimEnd('\0', ' ');
	}

	public class DICOMElement
	{
		/// <summary>
		/// An element of the tag, with the VR the data dictionary gives it ("UN" for a tag it does
		/// not know) and no value yet.
		/// </summary>
		public static DICOMElement CreateFromTag(uint tag)
		{
			return new DICOMElement(0, tag, DICOMSharp.Data.Dictionary.DataDictionary.LookupVR(tag), null, null);
		}

		internal DICOMElement(long address, uint tag, string vr, object data, SQItem ownedItem)
		{
			Address = address;
			Tag = tag;
			VR = vr;
			Data = data;
			OwnedItem = ownedItem;
		}

		/// <summary>
		/// The element's place in the file, counted from 1 in the order elements are met (those
		/// inside a sequence right after the sequence element).
		/// </summary>
		public long Address { get; }
		public uint Tag { get; }
		public ushort Group => (ushort)(Tag >> 16);
		public ushort Elem => (ushort)(Tag & 0xFFFF);
		public string VR { get; }
		public string VRShort => VR;

		/// <summary>
		/// The value: an ElementData for an element read from a file (its bytes, its text, or its
		/// items), or what was set (a string, a number, a list of items).
		/// </summary>
		public dynamic Data { get; set; }

		public void InitWithData(object data)
		{
			Data = data;
		}

		/// <summary>
		/// The value as text.
		/// </summary>
		public string Display => Data == null ? string.Empty : (string)Data.ToString();
		public string ValueAsString => Display;

		/// <summary>
		/// The value as the bytes of a Part 10 file: those read, text (padded to even length), a
		/// number in the VR's binary form, or nothing for a sequence.
		/// </summary>
		internal byte[] Encode()
		{
			object data = Data;
			switch (data)
			{
				case null:
					return new byte[0];
				case ElementData read:
					return (byte[])read;
				case ushort us:
					return BitConverter.GetBytes(us);
				case uint ul when VR == "UL":
					return BitConverter.GetBytes(ul);
				case long l when VR == "UL":
					return BitConverter.GetBytes((uint)l);
				case ulong ul2 when VR == "UL":
					return BitConverter.GetBytes((uint)ul2);
				case int i when VR == "US":
					return BitConverter.GetBytes((ushort)i);
			}
			string text = Convert.ToString(data, System.Globalization.CultureInfo.InvariantCulture);
			if (text.Length % 2 == 1)
				text += VR == "UI" ? "\0" : " ";
			return Encoding.ASCII.GetBytes(text);
		}

		/// <summary>
		/// The sequence item that holds this element; null for an element of the data set itself.
		/// </summary>
		public SQItem OwnedItem { get; }
	}

	public class SQItem
	{
		public SQItem(DICOMElement parent)
		{
			Parent = parent;
		}

		/// <summary>
		/// The sequence element that holds this item.
		/// </summary>
		public DICOMElement Parent { get; }
		public List<DICOMElement> DICOMElements { get; } = new List<DICOMElement>();
		public List<DICOMElement> Elements => DICOMElements;
		public List<DICOMElement> ElementList => DICOMElements;
	}
}

namespace DICOMSharp.Data
{
	/// <summary>
	/// Tags as (group &lt;&lt; 16) | element.
	/// </summary>
	public enum PredefinedTag : uint
	{
		Manufacturer = 0x00080070,
		ManufacturerModelName = 0x00081090,
		SoftwareVersions = 0x00181020
	}

	public class SourceFileInfo
	{
		readonly string _FileName;

		public SourceFileInfo(string fileName)
		{
			_FileName = fileName;
		}

		public string FileName() => _FileName;
	}

	/// <summary>
	/// The elements of a data set by tag.
	/// </summary>
	public class ElementDictionary : Dictionary<uint, DICOMElement>
	{
		public bool Contains(uint tag) => ContainsKey(tag);
	}

	public class DICOMData
	{
		public ElementDictionary Elements { get; } = new ElementDictionary();
		public Dictionary<uint, DICOMElement> DICOMElements => Elements;

		public DICOMElement this[uint tag] => Elements[tag];

		public bool ContainsElement(uint tag) => Elements.ContainsKey(tag);

		/// <summary>
		/// Writes the elements as a Part 10 file (explicit VR little endian, its meta group made
		/// from the SOP class and instance); false, with the reason given to the logger, when it
		/// can't be written.
		/// </summary>
		public bool Save(string fileName, ILogger logger)
		{
			try
			{
				var file = new Dicom.DicomFile(ToDataset(Elements.Values.Where(e => e.Group != 0x0002)));
				System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(fileName)));
				file.Save(fileName);
				return true;
			}
			catch (Exception ex) when (ex is System.IO.IOException || ex is UnauthorizedAccessException || ex is Dicom.DicomDataException || ex is ArgumentException)
			{
				logger?.Log("Could not write " + fileName + ": " + ex.Message);
				return false;
			}
		}

		static Dicom.DicomDataset ToDataset(IEnumerable<DICOMElement> elements)
		{
			var dataset = new Dicom.DicomDataset();
			foreach (DICOMElement element in elements)
			{
				var tag = new Dicom.DicomTag(element.Group, element.Elem);
				object data = element.Data;
				if (element.VR == "SQ")
				{
					var items = data is ElementData read ? (List<SQItem>)read : data as List<SQItem> ?? new List<SQItem>();
					dataset.Add(new Dicom.DicomSequence(tag, items.Select(item => ToDataset(item.DICOMElements))));
				}
				else
				{
					dataset.Add(new Dicom.DicomElement(tag, element.VR, new Dicom.IO.Buffer.MemoryByteBuffer(element.Encode())));
				}
			}
			return dataset;
		}

		/// <summary>
		/// The data set and the file it was read from.
		/// </summary>
		public DICOMData DataSet => this;
		public SourceFileInfo SourceFile { get; private set; } = new SourceFileInfo(string.Empty);

		/// <summary>
		/// Reads a DICOM Part 10 file into the elements; false (with the reason given to the
		/// logger) when it can't be read. Without loadPixelData the pixel data is left out.
		/// </summary>
		public bool ParseFile(string fileName, bool loadPixelData, ILogger logger)
		{
			Elements.Clear();
			_NextAddress = 0;
			SourceFile = new SourceFileInfo(fileName);
			try
			{
				var file = Dicom.DicomFile.Open(fileName);
				foreach (Dicom.DicomItem item in file.FileMetaInfo.Concat(file.Dataset))
				{
					if (loadPixelData || !item.Tag.Equals(Dicom.DicomTag.PixelData))
					{
						DICOMElement element = Convert(item, null);
						Elements[element.Tag] = element;
					}
				}
				return true;
			}
			catch (Exception ex) when (ex is System.IO.IOException || ex is Dicom.DicomDataException || ex is UnauthorizedAccessException)
			{
				logger?.Log("Could not read " + fileName + ": " + ex.Message);
				return false;
			}
		}

		public bool FromFileFast(string fileName, bool loadPixelData, ILogger logger)
		{
			return ParseFile(fileName, loadPixelData, logger);
		}

		/// <summary>
		/// Where an archive keeps the instance: study UID, series UID, then the instance UID with
		/// ".dcm", as a relative path; empty, with the reason given to the logger, when a UID is
		/// missing.
		/// </summary>
		public string GetStoragePath(ILogger logger)
		{
			var parts = new List<string>();
			foreach (uint tag in new uint[] { 0x0020000D, 0x0020000E, 0x00080018 })
			{
				string uid = Elements.TryGetValue(tag, out DICOMElement element) ? element.Data.ToString() : string.Empty;
				if (uid.Length == 0)
				{
					logger?.Log(string.Format("No UID ({0:X4},{1:X4}) for the storage path.", tag >> 16, tag & 0xFFFF));
					return string.Empty;
				}
				parts.Add(uid);
			}
			return System.IO.Path.Combine(parts[0], parts[1], parts[2] + ".dcm");
		}

		long _NextAddress;

		DICOMElement Convert(Dicom.DicomItem item, SQItem owner)
		{
			long address = ++_NextAddress;
			uint tag = ((uint)item.Tag.Group << 16) | item.Tag.Element;
			switch (item)
			{
				case Dicom.DicomSequence sequence:
					var element = new DICOMElement(address, tag, "SQ", null, owner);
					var items = new List<SQItem>();
					foreach (Dicom.DicomDataset dataset in sequence.Items)
					{
						var sqItem = new SQItem(element);
						sqItem.DICOMElements.AddRange(dataset.Select(child => Convert(child, sqItem)));
						items.Add(sqItem);
					}
					element.Data = new ElementData(items);
					return element;
				case Dicom.DicomFragmentSequence fragments:
					return new DICOMElement(address, tag, fragments.ValueRepresentation, new ElementData(fragments.Fragments.SelectMany(f => f.Data).ToArray()), owner);
				default:
					var value = (Dicom.DicomElement)item;
					return new DICOMElement(address, tag, value.ValueRepresentation, new ElementData(value.Buffer.Data), owner);
			}
		}
	}
}

namespace DICOMSharp.Data.Tags
{
	/// <summary>
	/// Tags as (group &lt;&lt; 16) | element.
	/// </summary>
	public static class DICOMTags
	{
		public const uint
			TransferSyntaxUID = 0x00020010,
			SourceApplicationEntityTitle = 0x00020016,
			SOPInstanceUID = 0x00080018,
			StudyDate = 0x00080020,
			SeriesDate = 0x00080021,
			StudyTime = 0x00080030,
			SeriesTime = 0x00080031,
			AccessionNumber = 0x00080050,
			Modality = 0x00080060,
			InstitutionName = 0x00080080,
			ReferringPhysicianName = 0x00080090,
			StudyDescription = 0x00081030,
			SeriesDescription = 0x0008103E,
			InstitutionalDepartmentName = 0x00081040,
			PerformingPhysicianName = 0x00081050,
			OperatorsName = 0x00081070,
			RecommendedDisplayFrameRate = 0x00082144,
			PatientName = 0x00100010,
			PatientID = 0x00100020,
			PatientBirthDate = 0x00100030,
			PatientSex = 0x00100040,
			PatientAge = 0x00101010,
			PatientWeight = 0x00101030,
			LastMenstrualDate = 0x001021D0,
			BodyPartExamined = 0x00180015,
			CineRate = 0x00180040,
			FrameTime = 0x00181063,
			StudyInstanceUID = 0x0020000D,
			SeriesInstanceUID = 0x0020000E,
			StudyID = 0x00200010,
			SeriesNumber = 0x00200011,
			InstanceNumber = 0x00200013,
			NumberOfPatientRelatedStudies = 0x00201200,
			NumberOfPatientRelatedSeries = 0x00201202,
			NumberOfPatientRelatedInstances = 0x00201204,
			NumberOfStudyRelatedSeries = 0x00201206,
			NumberOfStudyRelatedInstances = 0x00201208,
			NumberOfSeriesRelatedInstances = 0x00201209,
			PhotometricInterpretation = 0x00280004,
			NumberOfFrames = 0x00280008,
			// The reason for the study (0032,1030), which states the indication.
			IndicationLabel = 0x00321030,
			RequestingPhysician = 0x00321032,
			RequestedProcedureDescription = 0x00321060,
			StudyComments = 0x00324000,
			AdmissionID = 0x00380010,
			ScheduledStationAETitle = 0x00400001,
			ScheduledProcedureStepStartDate = 0x00400002,
			ScheduledProcedureStepStartTime = 0x00400003,
			ScheduledPerformingPhysicianName = 0x00400006,
			ScheduledProcedureStepDescription = 0x00400007,
			ScheduledProcedureStepID = 0x00400009,
			ScheduledStationName = 0x00400010,
			ScheduledProcedureStepLocation = 0x00400011,
			ScheduledProcedureStepSequence = 0x00400100,
			RequestedProcedureID = 0x00401001,
			ReasonForTheRequestedProcedure = 0x00401002,
			RequestedProcedurePriority = 0x00401003,
			PixelData = 0x7FE00010;
	}

}

namespace DICOMSharp.Data.Dictionary
{
	using DICOMSharp.Data.Tags;

	public class DataDictionaryElement
	{
		public DataDictionaryElement(uint tag, string vr, string description)
		{
			Group = (ushort)(tag >> 16);
			Elem = (ushort)(tag & 0xFFFF);
			VR = vr;
			Description = description;
		}

		public ushort Group { get; }
		public ushort Elem { get; }
		public string VR { get; }
		public string Description { get; }
	}

	/// <summary>
	/// The tags of DICOMTags with their VR and name, as the DICOM standard's data dictionary (part
	/// 6) gives them.
	/// </summary>
	public static class DataDictionary
	{
		static readonly Dictionary<uint, DataDictionaryElement> Entries = new Dictionary<uint, DataDictionaryElement>
		{
			{ DICOMTags.TransferSyntaxUID, new DataDictionaryElement(DICOMTags.TransferSyntaxUID, "UI", "Transfer Syntax UID") },
			{ DICOMTags.SourceApplicationEntityTitle, new DataDictionaryElement(DICOMTags.SourceApplicationEntityTitle, "AE", "Source Application Entity Title") },
			{ DICOMTags.SOPInstanceUID, new DataDictionaryElement(DICOMTags.SOPInstanceUID, "UI", "SOP Instance UID") },
			{ DICOMTags.StudyDate, new DataDictionaryElement(DICOMTags.StudyDate, "DA", "Study Date") },
			{ DICOMTags.SeriesDate, new DataDictionaryElement(DICOMTags.SeriesDate, "DA", "Series Date") },
			{ DICOMTags.StudyTime, new DataDictionaryElement(DICOMTags.StudyTime, "TM", "Study Time") },
			{ DICOMTags.SeriesTime, new DataDictionaryElement(DICOMTags.SeriesTime, "TM", "Series Time") },
			{ DICOMTags.AccessionNumber, new DataDictionaryElement(DICOMTags.AccessionNumber, "SH", "Accession Number") },
			{ DICOMTags.Modality, new DataDictionaryElement(DICOMTags.Modality, "CS", "Modality") },
			{ DICOMTags.InstitutionName, new DataDictionaryElement(DICOMTags.InstitutionName, "LO", "Institution Name") },
			{ DICOMTags.ReferringPhysicianName, new DataDictionaryElement(DICOMTags.ReferringPhysicianName, "PN", "Referring Physician's Name") },
			{ DICOMTags.StudyDescription, new DataDictionaryElement(DICOMTags.StudyDescription, "LO", "Study Description") },
			{ DICOMTags.SeriesDescription, new DataDictionaryElement(DICOMTags.SeriesDescription, "LO", "Series Description") },
			{ DICOMTags.InstitutionalDepartmentName, new DataDictionaryElement(DICOMTags.InstitutionalDepartmentName, "LO", "Institutional Department Name") },
			{ DICOMTags.PerformingPhysicianName, new DataDictionaryElement(DICOMTags.PerformingPhysicianName, "PN", "Performing Physician's Name") },
			{ DICOMTags.OperatorsName, new DataDictionaryElement(DICOMTags.OperatorsName, "PN", "Operators' Name") },
			{ DICOMTags.RecommendedDisplayFrameRate, new DataDictionaryElement(DICOMTags.RecommendedDisplayFrameRate, "IS", "Recommended Display Frame Rate") },
			{ DICOMTags.PatientName, new DataDictionaryElement(DICOMTags.PatientName, "PN", "Patient's Name") },
			{ DICOMTags.PatientID, new DataDictionaryElement(DICOMTags.PatientID, "LO", "Patient ID") },
			{ DICOMTags.PatientBirthDate, new DataDictionaryElement(DICOMTags.PatientBirthDate, "DA", "Patient's Birth Date") },
			{ DICOMTags.PatientSex, new DataDictionaryElement(DICOMTags.PatientSex, "CS", "Patient's Sex") },
			{ DICOMTags.PatientAge, new DataDictionaryElement(DICOMTags.PatientAge, "AS", "Patient's Age") },
			{ DICOMTags.PatientWeight, new DataDictionaryElement(DICOMTags.PatientWeight, "DS", "Patient's Weight") },
			{ DICOMTags.LastMenstrualDate, new DataDictionaryElement(DICOMTags.LastMenstrualDate, "DA", "Last Menstrual Date") },
			{ DICOMTags.BodyPartExamined, new DataDictionaryElement(DICOMTags.BodyPartExamined, "CS", "Body Part Examined") },
			{ DICOMTags.CineRate, new DataDictionaryElement(DICOMTags.CineRate, "IS", "Cine Rate") },
			{ DICOMTags.FrameTime, new DataDictionaryElement(DICOMTags.FrameTime, "DS", "Frame Time") },
			{ DICOMTags.StudyInstanceUID, new DataDictionaryElement(DICOMTags.StudyInstanceUID, "UI", "Study Instance UID") },
			{ DICOMTags.SeriesInstanceUID, new DataDictionaryElement(DICOMTags.SeriesInstanceUID, "UI", "Series Instance UID") },
			{ DICOMTags.StudyID, new DataDictionaryElement(DICOMTags.StudyID, "SH", "Study ID") },
			{ DICOMTags.SeriesNumber, new DataDictionaryElement(DICOMTags.SeriesNumber, "IS", "Series Number") },
			{ DICOMTags.InstanceNumber, new DataDictionaryElement(DICOMTags.InstanceNumber, "IS", "Instance Number") },
			{ DICOMTags.NumberOfPatientRelatedStudies, new DataDictionaryElement(DICOMTags.NumberOfPatientRelatedStudies, "IS", "Number of Patient Related Studies") },
			{ DICOMTags.NumberOfPatientRelatedSeries, new DataDictionaryElement(DICOMTags.NumberOfPatientRelatedSeries, "IS", "Number of Patient Related Series") },
			{ DICOMTags.NumberOfPatientRelatedInstances, new DataDictionaryElement(DICOMTags.NumberOfPatientRelatedInstances, "IS", "Number of Patient Related Instances") },
			{ DICOMTags.NumberOfStudyRelatedSeries, new DataDictionaryElement(DICOMTags.NumberOfStudyRelatedSeries, "IS", "Number of Study Related Series") },
			{ DICOMTags.NumberOfStudyRelatedInstances, new DataDictionaryElement(DICOMTags.NumberOfStudyRelatedInstances, "IS", "Number of Study Related Instances") },
			{ DICOMTags.NumberOfSeriesRelatedInstances, new DataDictionaryElement(DICOMTags.NumberOfSeriesRelatedInstances, "IS", "Number of Series Related Instances") },
			{ DICOMTags.PhotometricInterpretation, new DataDictionaryElement(DICOMTags.PhotometricInterpretation, "CS", "Photometric Interpretation") },
			{ DICOMTags.NumberOfFrames, new DataDictionaryElement(DICOMTags.NumberOfFrames, "IS", "Number of Frames") },
			{ DICOMTags.IndicationLabel, new DataDictionaryElement(DICOMTags.IndicationLabel, "LO", "Reason for Study") },
			{ DICOMTags.RequestingPhysician, new DataDictionaryElement(DICOMTags.RequestingPhysician, "PN", "Requesting Physician") },
			{ DICOMTags.RequestedProcedureDescription, new DataDictionaryElement(DICOMTags.RequestedProcedureDescription, "LO", "Requested Procedure Description") },
			{ DICOMTags.StudyComments, new DataDictionaryElement(DICOMTags.StudyComments, "LT", "Study Comments") },
			{ DICOMTags.AdmissionID, new DataDictionaryElement(DICOMTags.AdmissionID, "LO", "Admission ID") },
			{ DICOMTags.ScheduledStationAETitle, new DataDictionaryElement(DICOMTags.ScheduledStationAETitle, "AE", "Scheduled Station AE Title") },
			{ DICOMTags.ScheduledProcedureStepStartDate, new DataDictionaryElement(DICOMTags.ScheduledProcedureStepStartDate, "DA", "Scheduled Procedure Step Start Date") },
			{ DICOMTags.ScheduledProcedureStepStartTime, new DataDictionaryElement(DICOMTags.ScheduledProcedureStepStartTime, "TM", "Scheduled Procedure Step Start Time") },
			{ DICOMTags.ScheduledPerformingPhysicianName, new DataDictionaryElement(DICOMTags.ScheduledPerformingPhysicianName, "PN", "Scheduled Performing Physician's Name") },
			{ DICOMTags.ScheduledProcedureStepDescription, new DataDictionaryElement(DICOMTags.ScheduledProcedureStepDescription, "LO", "Scheduled Procedure Step Description") },
			{ DICOMTags.ScheduledProcedureStepID, new DataDictionaryElement(DICOMTags.ScheduledProcedureStepID, "SH", "Scheduled Procedure Step ID") },
			{ DICOMTags.ScheduledStationName, new DataDictionaryElement(DICOMTags.ScheduledStationName, "SH", "Scheduled Station Name") },
			{ DICOMTags.ScheduledProcedureStepLocation, new DataDictionaryElement(DICOMTags.ScheduledProcedureStepLocation, "SH", "Scheduled Procedure Step Location") },
			{ DICOMTags.ScheduledProcedureStepSequence, new DataDictionaryElement(DICOMTags.ScheduledProcedureStepSequence, "SQ", "Scheduled Procedure Step Sequence") },
			{ DICOMTags.RequestedProcedureID, new DataDictionaryElement(DICOMTags.RequestedProcedureID, "SH", "Requested Procedure ID") },
			{ DICOMTags.ReasonForTheRequestedProcedure, new DataDictionaryElement(DICOMTags.ReasonForTheRequestedProcedure, "LO", "Reason for the Requested Procedure") },
			{ DICOMTags.RequestedProcedurePriority, new DataDictionaryElement(DICOMTags.RequestedProcedurePriority, "SH", "Requested Procedure Priority") },
			{ DICOMTags.PixelData, new DataDictionaryElement(DICOMTags.PixelData, "OW", "Pixel Data") },
		};

		/// <summary>
		/// The entry of the tag; null for a tag the dictionary does not hold.
		/// </summary>
		public static DataDictionaryElement LookupElement(uint tag)
		{
			return Entries.TryGetValue(tag, out DataDictionaryElement element) ? element : null;
		}

		internal static string LookupVR(uint tag)
		{
			return LookupElement(tag)?.VR ?? "UN";
		}
	}
}

namespace DICOMSharp
{
	public static class DICOM
	{
		/// <summary>
		/// A new element of the tag, typed by the data dictionary.
		/// </summary>
		public static DICOMElement LookupDICOMElement(uint tag)
		{
			return DICOMElement.CreateFromTag(tag);
		}
	}
}

namespace DICOMSharp.Util
{
	public static class FileUtil
	{
		public delegate void ImageAddedHandler(DICOMSharp.Data.DICOMData data, string fileName);

		public static bool ParseDICOMFile(DICOMSharp.Data.DICOMData data, string fileName, bool loadPixelData, ILogger logger)
		{
			return data.ParseFile(fileName, loadPixelData, logger);
		}

		/// <summary>
		/// The instance's file name under an archive: its storage path (study, series, instance UID).
		/// </summary>
		public static string GenerateFilenameFromImage(DICOMSharp.Data.DICOMData data, ILogger logger)
		{
			return data.GetStoragePath(logger);
		}

		/// <summary>
		/// A new DICOM UID under the 2.25 root: a UUID as a decimal number, unique whatever the
		/// time given.
		/// </summary>
		public static string GenerateUid(DateTime time)
		{
			byte[] bytes = Guid.NewGuid().ToByteArray().Concat(new byte[] { 0 }).ToArray();
			return "2.25." + new System.Numerics.BigInteger(bytes).ToString();
		}
	}
}
