// Stand-in for DICOMSharp's data model (DICOMSharp.Data and its Elements, Tags, Logging and Util
// namespaces), written from PelvoNo's calls. A file is parsed by the fo-dicom stand-in's Part 10
// reader and turned into DICOMSharp's shape: a dictionary of elements by tag, each with its value,
// and sequences as lists of items whose elements know the item that owns them.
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

		public override string ToString() => _Items != null ? string.Empty : Encoding.UTF8.GetString(_Bytes).TrimEnd('\0', ' ');
	}

	public class DICOMElement
	{
		internal DICOMElement(long address, uint tag, string vr, ElementData data, SQItem ownedItem)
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
		public ElementData Data { get; internal set; }

		/// <summary>
		/// The sequence item that holds this element; null for an element of the data set itself.
		/// </summary>
		public SQItem OwnedItem { get; }
	}

	public class SQItem
	{
		internal SQItem(DICOMElement parent)
		{
			Parent = parent;
		}

		/// <summary>
		/// The sequence element that holds this item.
		/// </summary>
		public DICOMElement Parent { get; }
		public List<DICOMElement> DICOMElements { get; } = new List<DICOMElement>();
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

	public class DICOMData
	{
		public Dictionary<uint, DICOMElement> Elements { get; } = new Dictionary<uint, DICOMElement>();
		public Dictionary<uint, DICOMElement> DICOMElements => Elements;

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
			AccessionNumber = 0x00080050,
			StudyDate = 0x00080020,
			StudyTime = 0x00080030,
			InstitutionName = 0x00080080,
			ReferringPhysicianName = 0x00080090,
			StudyDescription = 0x00081030,
			PerformingPhysicianName = 0x00081050,
			OperatorsName = 0x00081070,
			RecommendedDisplayFrameRate = 0x00082144,
			PatientName = 0x00100010,
			PatientID = 0x00100020,
			PatientBirthDate = 0x00100030,
			PatientSex = 0x00100040,
			PatientAge = 0x00101010,
			FrameTime = 0x00181063,
			CineRate = 0x00180040,
			NumberOfFrames = 0x00280008,
			// The reason for the study (0032,1030), which states the indication.
			IndicationLabel = 0x00321030,
			StudyComments = 0x00324000;
	}

}

namespace DICOMSharp.Util
{
	public static class FileUtil
	{
		public delegate void ImageAddedHandler(DICOMSharp.Data.DICOMData data, string fileName);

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
