// Stand-in for BumpKit's GifEncoder, written from PelvoNo's calls: an animated GIF (GIF89a with a
// looping extension) whose frames System.Drawing encodes one by one; each frame's colour table
// and image data are copied into the animation with its delay.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace BumpKit
{
	public class GifEncoder : IDisposable
	{
		readonly Stream _Stream;
		readonly int? _Width, _Height, _RepeatCount;
		bool _HeaderWritten;

		/// <summary>
		/// repeatCount: how often the animation plays again, null or 0 for ever.
		/// </summary>
		public GifEncoder(Stream stream, int? width = null, int? height = null, int? repeatCount = null)
		{
			_Stream = stream;
			_Width = width;
			_Height = height;
			_RepeatCount = repeatCount;
		}

		public void AddFrame(Image img, int x = 0, int y = 0, TimeSpan? frameDelay = null)
		{
			byte[] gif;
			using (var frame = new MemoryStream())
			{
				img.Save(frame, ImageFormat.Gif);
				gif = frame.ToArray();
			}
			int pos = 6;
			int screenPacked = gif[pos + 4];
			pos += 7;
			byte[] colorTable = null;
			if ((screenPacked & 0x80) != 0)
			{
				colorTable = new byte[3 << ((screenPacked & 7) + 1)];
				Array.Copy(gif, pos, colorTable, 0, colorTable.Length);
				pos += colorTable.Length;
			}
			while (gif[pos] == 0x21)
				pos = SkipSubBlocks(gif, pos + 2);
			if (gif[pos] != 0x2C)
				throw new InvalidDataException("The encoded frame holds no image.");

			if (!_HeaderWritten)
				WriteHeader(_Width ?? img.Width, _Height ?? img.Height);

			int delay = (int)Math.Round((frameDelay ?? TimeSpan.Zero).TotalMilliseconds / 10);
			Write(0x21, 0xF9, 4, 0, (byte)(delay & 0xFF), (byte)(delay >> 8), 0, 0);

			int imagePacked = gif[pos + 9];
			Write(0x2C, (byte)(x & 0xFF), (byte)(x >> 8), (byte)(y & 0xFF), (byte)(y >> 8));
			_Stream.Write(gif, pos + 5, 4);
			pos += 10;
			if ((imagePacked & 0x80) != 0)
			{
				int length = 3 << ((imagePacked & 7) + 1);
				Write((byte)imagePacked);
				_Stream.Write(gif, pos, length);
				pos += length;
			}
			else if (colorTable != null)
			{
				// The frame's global table travels as its local one.
				Write((byte)(0x80 | (imagePacked & 0x40) | (screenPacked & 7)));
				_Stream.Write(colorTable, 0, colorTable.Length);
			}
			else
			{
				Write((byte)imagePacked);
			}
			// The LZW code size, then the image data blocks.
			int end = SkipSubBlocks(gif, pos + 1);
			_Stream.Write(gif, pos, end - pos);
		}

		static int SkipSubBlocks(byte[] gif, int pos)
		{
			while (gif[pos] != 0)
				pos += gif[pos] + 1;
			return pos + 1;
		}

		void WriteHeader(int width, int height)
		{
			_HeaderWritten = true;
			_Stream.Write(Encoding.ASCII.GetBytes("GIF89a"), 0, 6);
			Write((byte)(width & 0xFF), (byte)(width >> 8), (byte)(height & 0xFF), (byte)(height >> 8), 0, 0, 0);
			int repeat = _RepeatCount ?? 0;
			Write(0x21, 0xFF, 11);
			_Stream.Write(Encoding.ASCII.GetBytes("NETSCAPE2.0"), 0, 11);
			Write(3, 1, (byte)(repeat & 0xFF), (byte)(repeat >> 8), 0);
		}

		void Write(params byte[] bytes)
		{
			_Stream.Write(bytes, 0, bytes.Length);
		}

		public void Dispose()
		{
			if (_HeaderWritten)
				Write(0x3B);
			_Stream.Flush();
		}
	}
}
