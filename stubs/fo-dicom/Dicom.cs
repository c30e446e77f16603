// Stand-in for fo-dicom (namespaces Dicom, Dicom.IO.Buffer, Dicom.Imaging, Dicom.Log), written from
// the calls of PelvoNo. It reads and writes DICOM Part 10 files for real: a 128-byte preamble,
// "DICM", the group 0002 meta information in explicit VR little endian, then the data set in
// explicit or implicit VR little endian (sequences of defined and undefined length, and the
// fragments of encapsulated pixel data). Files are written in explicit VR little endian, or in
// their own transfer syntax when the pixel data is encapsulated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Dicom.IO.Buffer;

namespace Dicom
{
	public enum FileReadOption
	{
		Default,
		ReadAll,
		ReadLargeOnDemand,
		SkipLargeTags
	}

	public sealed class DicomTag : IEquatable<DicomTag>, IComparable<DicomTag>
	{
		public DicomTag(ushort group, ushort element)
		{
			Group = group;
			Element = element;
		}

		public ushort Group { get; }
		public ushort Element { get; }

		internal uint Key => ((uint)Group << 16) | Element;

		public bool Equals(DicomTag other) => other != null && other.Key == Key;
		public override bool Equals(object obj) => Equals(obj as DicomTag);
		public override int GetHashCode() => (int)Key;
		public int CompareTo(DicomTag other) => Key.CompareTo(other.Key);
		public override string ToString() => string.Format("({0:X4},{1:X4})", Group, Element);

		public static readonly DicomTag FileMetaInformationGroupLength = new DicomTag(0x0002, 0x0000);
		public static readonly DicomTag FileMetaInformationVersion = new DicomTag(0x0002, 0x0001);
		public static readonly DicomTag MediaStorageSOPClassUID = new DicomTag(0x0002, 0x0002);
		public static readonly DicomTag MediaStorageSOPInstanceUID = new DicomTag(0x0002, 0x0003);
		public static readonly DicomTag TransferSyntaxUID = new DicomTag(0x0002, 0x0010);
		public static readonly DicomTag ImplementationClassUID = new DicomTag(0x0002, 0x0012);
		public static readonly DicomTag SOPClassUID = new DicomTag(0x0008, 0x0016);
		public static readonly DicomTag SOPInstanceUID = new DicomTag(0x0008, 0x0018);
		public static readonly DicomTag Manufacturer = new DicomTag(0x0008, 0x0070);
		public static readonly DicomTag ManufacturerModelName = new DicomTag(0x0008, 0x1090);
		public static readonly DicomTag CineRate = new DicomTag(0x0018, 0x0040);
		public static readonly DicomTag FrameTime = new DicomTag(0x0018, 0x1063);
		public static readonly DicomTag SoftwareVersions = new DicomTag(0x0018, 0x1020);
		public static readonly DicomTag SequenceOfUltrasoundRegions = new DicomTag(0x0018, 0x6011);
		public static readonly DicomTag ImageComments = new DicomTag(0x0020, 0x4000);
		public static readonly DicomTag SamplesPerPixel = new DicomTag(0x0028, 0x0002);
		public static readonly DicomTag PhotometricInterpretation = new DicomTag(0x0028, 0x0004);
		public static readonly DicomTag PlanarConfiguration = new DicomTag(0x0028, 0x0006);
		public static readonly DicomTag NumberOfFrames = new DicomTag(0x0028, 0x0008);
		public static readonly DicomTag Rows = new DicomTag(0x0028, 0x0010);
		public static readonly DicomTag Columns = new DicomTag(0x0028, 0x0011);
		public static readonly DicomTag BitsAllocated = new DicomTag(0x0028, 0x0100);
		public static readonly DicomTag BitsStored = new DicomTag(0x0028, 0x0101);
		public static readonly DicomTag PixelRepresentation = new DicomTag(0x0028, 0x0103);
		public static readonly DicomTag WindowCenter = new DicomTag(0x0028, 0x1050);
		public static readonly DicomTag WindowWidth = new DicomTag(0x0028, 0x1051);
		public static readonly DicomTag RescaleIntercept = new DicomTag(0x0028, 0x1052);
		public static readonly DicomTag RescaleSlope = new DicomTag(0x0028, 0x1053);
		public static readonly DicomTag PixelData = new DicomTag(0x7FE0, 0x0010);

		internal static readonly DicomTag Item = new DicomTag(0xFFFE, 0xE000);
		internal static readonly DicomTag ItemDelimitation = new DicomTag(0xFFFE, 0xE00D);
		internal static readonly DicomTag SequenceDelimitation = new DicomTag(0xFFFE, 0xE0DD);

		/// <summary>
		/// The value representations that an implicit VR data set does not state.
		/// </summary>
		internal static string ImplicitVR(DicomTag tag)
		{
			// Only the tags listed here get a known VR in this stub, and any other tag gives UN,
			// whereas fo-dicom looks the tag up in its full data dictionary.
			if (tag.Element == 0x0000)
				return "UL";
			switch (tag.Key)
			{
				case 0x00020001: return "OB";
				case 0x00020002: case 0x00020003: case 0x00020010: case 0x00020012:
				case 0x00080016: case 0x00080018: case 0x0020000D: case 0x0020000E: return "UI";
				case 0x00080020: case 0x00100030: return "DA";
				case 0x00080030: return "TM";
				case 0x00080060: case 0x00280004: case 0x00100040: return "CS";
				case 0x00180040: case 0x00280008: case 0x00200013: return "IS";
				case 0x00181063: case 0x00281050: case 0x00281051: case 0x00281052: case 0x00281053: return "DS";
				case 0x00186011: return "SQ";
				case 0x00100010: case 0x00080090: return "PN";
				case 0x00080070: case 0x00081090: case 0x00181020: case 0x00100020: return "LO";
				case 0x00204000: return "LT";
				case 0x00280002: case 0x00280006: case 0x00280010: case 0x00280011:
				case 0x00280100: case 0x00280101: case 0x00280102: case 0x00280103: return "US";
				case 0x7FE00010: return "OW";
				default: return "UN";
			}
		}
	}

	public sealed class DicomTransferSyntax
	{
		DicomTransferSyntax(string uid, bool explicitVR, bool encapsulated)
		{
			UID = uid;
			IsExplicitVR = explicitVR;
			IsEncapsulated = encapsulated;
		}

		public string UID { get; }
		public bool IsExplicitVR { get; }
		public bool IsEncapsulated { get; }

		public static readonly DicomTransferSyntax ImplicitVRLittleEndian = new DicomTransferSyntax("1.2.840.10008.1.2", false, false);
		public static readonly DicomTransferSyntax ExplicitVRLittleEndian = new DicomTransferSyntax("1.2.840.10008.1.2.1", true, false);

		/// <summary>
		/// Any syntax other than the two native little-endian ones is taken to be explicit VR
		/// with encapsulated pixel data (big endian is not read).
		/// </summary>
		public static DicomTransferSyntax Parse(string uid)
		{
			uid = (uid ?? string.Empty).Trim('\0', ' ');
			if (uid == ImplicitVRLittleEndian.UID)
				return ImplicitVRLittleEndian;
			if (uid == ExplicitVRLittleEndian.UID || uid.Length == 0)
				return ExplicitVRLittleEndian;
			// fo-dicom reads explicit VR big endian, but this stub throws on it. This stub also
			// treats every UID other than the two native little-endian ones as encapsulated,
			// deflated syntax included, which fo-dicom does not.
			if (uid == "1.2.840.10008.1.2.2")
				throw new DicomDataException("Explicit VR big endian is not supported.");
			return new DicomTransferSyntax(uid, true, true);
		}

		public override string ToString() => UID;
	}

	public class DicomDataException : Exception
	{
		public DicomDataException(string message) : base(message) { }
	}

	public abstract class DicomItem
	{
		protected DicomItem(DicomTag tag, string vr)
		{
			Tag = tag;
			ValueRepresentation = vr;
		}

		public DicomTag Tag { get; }
		public string ValueRepresentation { get; }
	}

	public class DicomElement : DicomItem
	{
		public DicomElement(DicomTag tag, string vr, IByteBuffer buffer) : base(tag, vr)
		{
			Buffer = buffer;
		}

		public IByteBuffer Buffer { get; }

		internal static readonly HashSet<string> TextVRs = new HashSet<string> { "AE", "AS", "CS", "DA", "DS", "DT", "IS", "LO", "LT", "PN", "SH", "ST", "TM", "UI", "UT", "UC", "UR" };

		internal bool IsText => TextVRs.Contains(ValueRepresentation);

		/// <summary>
		/// The values of the element: the backslash-separated parts of a text value, or the
		/// numbers of a binary one.
		/// </summary>
		internal object[] Values()
		{
			byte[] data = Buffer.Data;
			if (IsText)
			{
				// Text is always decoded as UTF-8 here, whereas fo-dicom decodes it with the data
				// set's Specific Character Set, which is ASCII when none is given.
				string text = Encoding.UTF8.GetString(data).TrimEnd('\0', ' ');
				return ValueRepresentation == "LT" || ValueRepresentation == "ST" || ValueRepresentation == "UT"
					? new object[] { text }
					: text.Split('\\').Select(v => (object)v.Trim(' ', '\0')).ToArray();
			}
			switch (ValueRepresentation)
			{
				case "US": return Enumerable.Range(0, data.Length / 2).Select(i => (object)BitConverter.ToUInt16(data, i * 2)).ToArray();
				case "SS": return Enumerable.Range(0, data.Length / 2).Select(i => (object)BitConverter.ToInt16(data, i * 2)).ToArray();
				case "UL": return Enumerable.Range(0, data.Length / 4).Select(i => (object)BitConverter.ToUInt32(data, i * 4)).ToArray();
				case "SL": return Enumerable.Range(0, data.Length / 4).Select(i => (object)BitConverter.ToInt32(data, i * 4)).ToArray();
				case "FL": return Enumerable.Range(0, data.Length / 4).Select(i => (object)BitConverter.ToSingle(data, i * 4)).ToArray();
				case "FD": return Enumerable.Range(0, data.Length / 8).Select(i => (object)BitConverter.ToDouble(data, i * 8)).ToArray();
				default: return new object[] { data };
			}
		}
	}

	public class DicomSequence : DicomItem
	{
		public DicomSequence(DicomTag tag, IEnumerable<DicomDataset> items) : base(tag, "SQ")
		{
			Items = items.ToList();
		}

		public IList<DicomDataset> Items { get; }
	}

	/// <summary>
	/// Encapsulated pixel data: the basic offset table and one fragment per item.
	/// </summary>
	public class DicomFragmentSequence : DicomItem
	{
		/// <summary>
		/// fo-dicom's DicomFragmentSequence is abstract, with separate subclasses for OB and OW
		/// fragments, but here the class is concrete and takes the VR as an argument.
		/// </summary>
		public DicomFragmentSequence(DicomTag tag, string vr, IByteBuffer offsetTable, IEnumerable<IByteBuffer> fragments) : base(tag, vr)
		{
			OffsetTable = offsetTable;
			Fragments = fragments.ToList();
		}

		public IByteBuffer OffsetTable { get; }
		public IList<IByteBuffer> Fragments { get; }
	}

	public class DicomDataset : IEnumerable<DicomItem>
	{
		readonly SortedDictionary<DicomTag, DicomItem> _Items = new SortedDictionary<DicomTag, DicomItem>();

		public DicomDataset()
		{
			InternalTransferSyntax = DicomTransferSyntax.ExplicitVRLittleEndian;
		}

		public DicomTransferSyntax InternalTransferSyntax { get; internal set; }

		public bool Contains(DicomTag tag) => _Items.ContainsKey(tag);

		public DicomItem GetDicomItem(DicomTag tag) => _Items.TryGetValue(tag, out DicomItem item) ? item : null;
		public T GetDicomItem<T>(DicomTag tag) where T : DicomItem => GetDicomItem(tag) as T;

		public void Add(DicomItem item) => _Items[item.Tag] = item;

		public bool Remove(DicomTag tag) => _Items.Remove(tag);

		/// <summary>
		/// Sets a text element from the values given (joined by backslashes), or a binary one of
		/// the numeric value representations.
		/// </summary>
		public DicomDataset AddOrUpdate<T>(DicomTag tag, params T[] values)
		{
			string vr = DicomTag.ImplicitVR(tag);
			byte[] data;
			if (vr == "UN" || DicomElement.TextVRs.Contains(vr))
			{
				if (vr == "UN")
					vr = "LO";
				data = Encoding.UTF8.GetBytes(string.Join("\\", values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture))));
				if (data.Length % 2 == 1)
					data = data.Concat(new[] { vr == "UI" ? (byte)0 : (byte)' ' }).ToArray();
			}
			else if (vr == "US")
				data = values.SelectMany(v => BitConverter.GetBytes(Convert.ToUInt16(v))).ToArray();
			else if (vr == "UL")
				data = values.SelectMany(v => BitConverter.GetBytes(Convert.ToUInt32(v))).ToArray();
			else
				data = values.SelectMany(v => (byte[])(object)v).ToArray();
			Add(new DicomElement(tag, vr, new MemoryByteBuffer(data)));
			return this;
		}

		/// <summary>
		/// The first value of the element, converted to T; false when the element is missing,
		/// empty or of another kind.
		/// </summary>
		public bool TryGetSingleValue<T>(DicomTag tag, out T value)
		{
			value = default(T);
			if (!(GetDicomItem(tag) is DicomElement element))
				return false;
			object[] values = element.Values();
			if (values.Length == 0 || (values[0] is string s && s.Length == 0))
				return false;
			try
			{
				value = (T)Convert.ChangeType(values[0], typeof(T), CultureInfo.InvariantCulture);
				return true;
			}
			catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
			{
				return false;
			}
		}

		/// <summary>
		/// The whole text of the element, backslashes included.
		/// </summary>
		public bool TryGetString(DicomTag tag, out string value)
		{
			value = null;
			if (!(GetDicomItem(tag) is DicomElement element) || !element.IsText)
				return false;
			value = string.Join("\\", element.Values());
			return true;
		}

		public IEnumerator<DicomItem> GetEnumerator() => _Items.Values.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class DicomFile
	{
		public DicomFile()
		{
			FileMetaInfo = new DicomDataset();
			Dataset = new DicomDataset();
		}

		public DicomFile(DicomDataset dataset) : this()
		{
			Dataset = dataset;
		}

		public DicomDataset FileMetaInfo { get; private set; }
		public DicomDataset Dataset { get; private set; }

		/// <summary>
		/// True for a file without meta information.
		/// </summary>
		public bool IsPartial => !FileMetaInfo.Any();

		public static DicomFile Open(string fileName, FileReadOption readOption = FileReadOption.Default)
		{
			// The read option is ignored here and every value is loaded into memory, whereas
			// fo-dicom honours it, for example by deferring large values under ReadLargeOnDemand.
			using (var stream = File.OpenRead(fileName))
				return DicomReader.ReadFile(stream);
		}

		public static Task<DicomFile> OpenAsync(string fileName, FileReadOption readOption = FileReadOption.Default)
		{
			return Task.Run(() => Open(fileName, readOption));
		}

		public void Save(string fileName)
		{
			using (var stream = File.Create(fileName))
				DicomWriter.WriteFile(stream, this);
		}
	}

	/// <summary>
	/// Reads a Part 10 file.
	/// </summary>
	static class DicomReader
	{
		const uint UndefinedLength = 0xFFFFFFFF;
		static readonly HashSet<string> LongVRs = new HashSet<string> { "OB", "OD", "OF", "OL", "OW", "SQ", "UC", "UN", "UR", "UT", "OV", "SV", "UV" };

		internal static DicomFile ReadFile(Stream stream)
		{
			var reader = new BinaryReader(stream);
			reader.ReadBytes(128);
			if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "DICM")
				throw new DicomDataException("Not a DICOM Part 10 file: no DICM prefix.");
			var file = new DicomFile();
			// The meta information is explicit VR little endian and all of group 0002.
			while (stream.Position < stream.Length)
			{
				long start = stream.Position;
				ushort group = reader.ReadUInt16();
				stream.Position = start;
				if (group != 0x0002)
					break;
				file.FileMetaInfo.Add(ReadItem(reader, true));
			}
			file.FileMetaInfo.TryGetSingleValue(DicomTag.TransferSyntaxUID, out string uid);
			var syntax = DicomTransferSyntax.Parse(uid);
			file.Dataset.InternalTransferSyntax = syntax;
			ReadDataset(reader, file.Dataset, syntax.IsExplicitVR, stream.Length);
			return file;
		}

		static void ReadDataset(BinaryReader reader, DicomDataset dataset, bool explicitVR, long end)
		{
			while (reader.BaseStream.Position < end)
			{
				DicomItem item = ReadItem(reader, explicitVR);
				if (item == null)
					return;
				dataset.Add(item);
			}
		}

		/// <summary>
		/// The next element, or null at an item delimitation.
		/// </summary>
		static DicomItem ReadItem(BinaryReader reader, bool explicitVR)
		{
			var tag = new DicomTag(reader.ReadUInt16(), reader.ReadUInt16());
			if (tag.Equals(DicomTag.ItemDelimitation))
			{
				reader.ReadUInt32();
				return null;
			}
			string vr;
			uint length;
			if (explicitVR)
			{
				vr = Encoding.ASCII.GetString(reader.ReadBytes(2));
				if (LongVRs.Contains(vr))
				{
					reader.ReadUInt16();
					length = reader.ReadUInt32();
				}
				else
					length = reader.ReadUInt16();
			}
			else
			{
				vr = DicomTag.ImplicitVR(tag);
				length = reader.ReadUInt32();
				if (length == UndefinedLength && vr == "UN")
					vr = "SQ";
			}
			if (vr == "SQ" || (vr == "UN" && length == UndefinedLength))
				return new DicomSequence(tag, ReadSequenceItems(reader, explicitVR && vr == "SQ", length));
			if (length == UndefinedLength)
				return ReadFragments(reader, tag, vr);
			return new DicomElement(tag, vr, new MemoryByteBuffer(reader.ReadBytes((int)length)));
		}

		static IEnumerable<DicomDataset> ReadSequenceItems(BinaryReader reader, bool explicitVR, uint length)
		{
			var items = new List<DicomDataset>();
			long end = length == UndefinedLength ? long.MaxValue : reader.BaseStream.Position + length;
			while (reader.BaseStream.Position < end)
			{
				var tag = new DicomTag(reader.ReadUInt16(), reader.ReadUInt16());
				uint itemLength = reader.ReadUInt32();
				if (tag.Equals(DicomTag.SequenceDelimitation))
					break;
				var item = new DicomDataset();
				ReadDataset(reader, item, explicitVR, itemLength == UndefinedLength ? long.MaxValue : reader.BaseStream.Position + itemLength);
				items.Add(item);
			}
			return items;
		}

		static DicomFragmentSequence ReadFragments(BinaryReader reader, DicomTag tag, string vr)
		{
			IByteBuffer offsets = null;
			var fragments = new List<IByteBuffer>();
			while (true)
			{
				var itemTag = new DicomTag(reader.ReadUInt16(), reader.ReadUInt16());
				uint length = reader.ReadUInt32();
				if (itemTag.Equals(DicomTag.SequenceDelimitation))
					break;
				var data = new MemoryByteBuffer(reader.ReadBytes((int)length));
				if (offsets == null)
					offsets = data;
				else
					fragments.Add(data);
			}
			return new DicomFragmentSequence(tag, vr, offsets ?? new MemoryByteBuffer(new byte[0]), fragments);
		}
	}

	/// <summary>
	/// Writes a Part 10 file.
	/// </summary>
	static class DicomWriter
	{
		static readonly HashSet<string> LongVRs = new HashSet<string> { "OB", "OD", "OF", "OL", "OW", "SQ", "UC", "UN", "UR", "UT", "OV", "SV", "UV" };

		internal static void WriteFile(Stream stream, DicomFile file)
		{
			DicomDataset dataset = file.Dataset;
			// fo-dicom writes the data set in the transfer syntax named in the file meta
			// information. This stub writes explicit VR little endian unless the data set holds
			// encapsulated pixel data, and it rebuilds the meta information on every save.
			DicomTransferSyntax syntax = dataset.Any(i => i is DicomFragmentSequence) ? dataset.InternalTransferSyntax : DicomTransferSyntax.ExplicitVRLittleEndian;
			var meta = new DicomDataset();
			meta.Add(new DicomElement(DicomTag.FileMetaInformationVersion, "OB", new MemoryByteBuffer(new byte[] { 0, 1 })));
			foreach (var (metaTag, dataTag) in new[] { (DicomTag.MediaStorageSOPClassUID, DicomTag.SOPClassUID), (DicomTag.MediaStorageSOPInstanceUID, DicomTag.SOPInstanceUID) })
			{
				if (dataset.TryGetString(dataTag, out string uid) || file.FileMetaInfo.TryGetString(metaTag, out uid))
					meta.AddOrUpdate(metaTag, uid);
			}
			meta.AddOrUpdate(DicomTag.TransferSyntaxUID, syntax.UID);
			meta.AddOrUpdate(DicomTag.ImplementationClassUID, "1.2.826.0.1.3680043.2.1143.107.104.103.115.2.1");
			var metaBytes = new MemoryStream();
			WriteDataset(new BinaryWriter(metaBytes), meta, true, true);

			var writer = new BinaryWriter(stream);
			writer.Write(new byte[128]);
			writer.Write(Encoding.ASCII.GetBytes("DICM"));
			WriteElement(writer, new DicomElement(DicomTag.FileMetaInformationGroupLength, "UL", new MemoryByteBuffer(BitConverter.GetBytes((uint)metaBytes.Length))), true);
			writer.Write(metaBytes.ToArray());
			WriteDataset(writer, dataset, syntax.IsExplicitVR);
			writer.Flush();
		}

		static void WriteDataset(BinaryWriter writer, DicomDataset dataset, bool explicitVR, bool meta = false)
		{
			foreach (DicomItem item in dataset)
			{
				// The meta information is written only from the meta data set.
				if ((item.Tag.Group == 0x0002) != meta)
					continue;
				switch (item)
				{
					case DicomElement element:
						WriteElement(writer, element, explicitVR);
						break;
					case DicomSequence sequence:
						WriteHeader(writer, sequence.Tag, "SQ", 0xFFFFFFFF, explicitVR);
						foreach (DicomDataset child in sequence.Items)
						{
							WriteTag(writer, DicomTag.Item, 0xFFFFFFFF);
							WriteDataset(writer, child, explicitVR);
							WriteTag(writer, DicomTag.ItemDelimitation, 0);
						}
						WriteTag(writer, DicomTag.SequenceDelimitation, 0);
						break;
					case DicomFragmentSequence fragments:
						WriteHeader(writer, fragments.Tag, fragments.ValueRepresentation, 0xFFFFFFFF, explicitVR);
						foreach (IByteBuffer fragment in new[] { fragments.OffsetTable }.Concat(fragments.Fragments))
						{
							WriteTag(writer, DicomTag.Item, (uint)fragment.Size);
							writer.Write(fragment.Data);
						}
						WriteTag(writer, DicomTag.SequenceDelimitation, 0);
						break;
				}
			}
		}

		static void WriteElement(BinaryWriter writer, DicomElement element, bool explicitVR)
		{
			byte[] data = element.Buffer.Data;
			if (data.Length % 2 == 1)
				data = data.Concat(new byte[] { 0 }).ToArray();
			WriteHeader(writer, element.Tag, element.ValueRepresentation, (uint)data.Length, explicitVR);
			writer.Write(data);
		}

		static void WriteHeader(BinaryWriter writer, DicomTag tag, string vr, uint length, bool explicitVR)
		{
			writer.Write(tag.Group);
			writer.Write(tag.Element);
			if (!explicitVR)
			{
				writer.Write(length);
				return;
			}
			writer.Write(Encoding.ASCII.GetBytes(vr));
			if (LongVRs.Contains(vr))
			{
				writer.Write((ushort)0);
				writer.Write(length);
			}
			else
				writer.Write((ushort)length);
		}

		static void WriteTag(BinaryWriter writer, DicomTag tag, uint length)
		{
			writer.Write(tag.Group);
			writer.Write(tag.Element);
			writer.Write(length);
		}
	}
}

namespace Dicom.IO.Buffer
{
	public interface IByteBuffer
	{
		byte[] Data { get; }
		long Size { get; }
	}

	public class MemoryByteBuffer : IByteBuffer
	{
		public MemoryByteBuffer(byte[] data)
		{
			Data = data;
		}

		public byte[] Data { get; }
		public long Size => Data.LongLength;
	}
}

namespace Dicom.Log
{
	/// <summary>
	/// A log of fo-dicom's own messages.
	/// </summary>
	public abstract class Logger
	{
	}

	/// <summary>
	/// This stub's Logger has no logging methods, unlike fo-dicom's Logger with Debug, Info, Warn
	/// and Error, and GetLogger only returns an empty named instance.
	/// </summary>
	public static class LogManager
	{
		/// <summary>
		/// The log of the given name; it keeps no messages.
		/// </summary>
		public static Logger GetLogger(string name) => new NamedLogger(name);

		sealed class NamedLogger : Logger
		{
			internal NamedLogger(string name)
			{
				Name = name;
			}

			internal string Name { get; }
		}
	}
}
