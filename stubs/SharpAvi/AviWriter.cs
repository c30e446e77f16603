// Stand-in for SharpAvi, written from PelvoNo's calls: an AVI file (RIFF, one video stream of
// uncompressed top-down DIB frames, with an idx1 index).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SharpAvi
{
	public enum BitsPerPixel
	{
		Bpp8 = 8,
		Bpp16 = 16,
		Bpp24 = 24,
		Bpp32 = 32
	}

	/// <summary>
	/// A four-character code; 0 is an uncompressed (BI_RGB) stream.
	/// </summary>
	public struct FourCC
	{
		public FourCC(uint value)
		{
			Value = value;
		}

		public uint Value { get; }
	}

	public static class CodecIds
	{
		public static readonly FourCC Uncompressed = new FourCC(0);
	}
}

namespace SharpAvi.Output
{
	public interface IAviVideoStream
	{
		int Width { get; set; }
		int Height { get; set; }
		BitsPerPixel BitsPerPixel { get; set; }
		FourCC Codec { get; set; }
		void WriteFrame(bool isKeyFrame, byte[] frameData, int startIndex, int count);
	}

	public class AviWriter : IDisposable
	{
		const int HeaderSize = 12 + 12 + 64 + 12 + 64 + 48 + 12;

		readonly FileStream _File;
		readonly List<Tuple<bool, long, int>> _Index = new List<Tuple<bool, long, int>>();
		VideoStream _Stream;
		bool _Closed;

		public AviWriter(string fileName)
		{
			_File = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
			_File.Write(new byte[HeaderSize], 0, HeaderSize);
			FramesPerSecond = 1;
		}

		public decimal FramesPerSecond { get; set; }
		public bool EmitIndex1 { get; set; } = true;

		public IAviVideoStream AddVideoStream(int width = 1, int height = 1, BitsPerPixel bitsPerPixel = BitsPerPixel.Bpp32)
		{
			// SharpAvi lets one writer hold several video and audio streams, but this stub throws
			// when AddVideoStream is called a second time.
			if (_Stream != null)
				throw new InvalidOperationException("This writer holds one video stream.");
			_Stream = new VideoStream(this) { Width = width, Height = height, BitsPerPixel = bitsPerPixel };
			return _Stream;
		}

		void WriteFrame(bool isKeyFrame, byte[] data, int start, int count)
		{
			long offset = _File.Position - (HeaderSize - 4);
			Chunk("00db", count);
			_File.Write(data, start, count);
			if (count % 2 == 1)
				_File.WriteByte(0);
			_Index.Add(Tuple.Create(isKeyFrame, offset, count));
		}

		void Chunk(string id, int size)
		{
			_File.Write(Encoding.ASCII.GetBytes(id), 0, 4);
			_File.Write(BitConverter.GetBytes(size), 0, 4);
		}

		/// <summary>
		/// Writes the index and the headers, which know the frame count and size only now.
		/// </summary>
		public void Close()
		{
			if (_Closed)
				return;
			_Closed = true;
			long moviEnd = _File.Position;
			// Only an idx1 index inside one RIFF chunk is written here, whereas SharpAvi also
			// writes OpenDML indexes and continues large files in further RIFF chunks.
			if (EmitIndex1)
			{
				Chunk("idx1", _Index.Count * 16);
				foreach (var entry in _Index)
				{
					_File.Write(Encoding.ASCII.GetBytes("00db"), 0, 4);
					_File.Write(BitConverter.GetBytes(entry.Item1 ? 0x10 : 0), 0, 4);
					_File.Write(BitConverter.GetBytes((int)entry.Item2), 0, 4);
					_File.Write(BitConverter.GetBytes(entry.Item3), 0, 4);
				}
			}
			long fileEnd = _File.Position;
			VideoStream stream = _Stream ?? new VideoStream(this);
			int frameSize = stream.Width * Math.Abs(stream.Height) * ((int)stream.BitsPerPixel / 8);
			int microSecPerFrame = FramesPerSecond > 0 ? (int)(1000000m / FramesPerSecond) : 0;
			// The rate is kept to a thousandth of a frame per second.
			int scale = 1000, rate = (int)(FramesPerSecond * scale);

			var header = new BinaryWriter(new MemoryStream());
			Action<string> id = s => header.Write(Encoding.ASCII.GetBytes(s));
			id("RIFF"); header.Write((int)(fileEnd - 8)); id("AVI ");
			id("LIST"); header.Write(4 + 64 + 12 + 64 + 48); id("hdrl");
			id("avih"); header.Write(56);
			header.Write(microSecPerFrame); header.Write(frameSize * (rate / scale + 1)); header.Write(0);
			header.Write(EmitIndex1 ? 0x10 : 0); header.Write(_Index.Count); header.Write(0); header.Write(1);
			header.Write(frameSize); header.Write(stream.Width); header.Write(Math.Abs(stream.Height));
			header.Write(new byte[16]);
			id("LIST"); header.Write(4 + 64 + 48); id("strl");
			id("strh"); header.Write(56);
			id("vids"); header.Write(stream.Codec.Value); header.Write(0); header.Write((short)0); header.Write((short)0);
			header.Write(0); header.Write(scale); header.Write(rate); header.Write(0); header.Write(_Index.Count);
			header.Write(frameSize); header.Write(-1); header.Write(0);
			header.Write((short)0); header.Write((short)0); header.Write((short)stream.Width); header.Write((short)Math.Abs(stream.Height));
			id("strf"); header.Write(40);
			// A negative height marks top-down rows, as bitmaps hold them.
			header.Write(40); header.Write(stream.Width); header.Write(-Math.Abs(stream.Height)); header.Write((short)1);
			header.Write((short)stream.BitsPerPixel); header.Write(stream.Codec.Value); header.Write(frameSize);
			header.Write(0); header.Write(0); header.Write(0); header.Write(0);
			id("LIST"); header.Write((int)(moviEnd - (HeaderSize - 4))); id("movi");
			header.Flush();

			_File.Position = 0;
			((MemoryStream)header.BaseStream).WriteTo(_File);
			_File.Dispose();
		}

		public void Dispose()
		{
			Close();
		}

		sealed class VideoStream : IAviVideoStream
		{
			readonly AviWriter _Writer;

			public VideoStream(AviWriter writer)
			{
				_Writer = writer;
				BitsPerPixel = BitsPerPixel.Bpp32;
				Codec = CodecIds.Uncompressed;
			}

			/// <summary>
			/// These properties can still be changed after frames have been written here, whereas
			/// SharpAvi throws once writing has started.
			/// </summary>
			public int Width { get; set; } = 1;
			public int Height { get; set; } = 1;
			public BitsPerPixel BitsPerPixel { get; set; }
			public FourCC Codec { get; set; }

			public void WriteFrame(bool isKeyFrame, byte[] frameData, int startIndex, int count)
			{
				_Writer.WriteFrame(isKeyFrame, frameData, startIndex, count);
			}
		}
	}
}
