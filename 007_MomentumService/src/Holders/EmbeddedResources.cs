using System;
using System.IO;
using System.Text;

namespace Holders
{
	/// <summary>
	/// Reads typed values by byte offset from the assembly's encoded data block. The block and its
	/// decoder are not part of this source, so the first read throws NotSupportedException (wrapped
	/// in a TypeInitializationException).
	/// </summary>
	internal class EmbeddedBlob
	{
		internal static readonly byte[] ResourceBytes;

		static EmbeddedBlob()
		{
			if (ResourceBytes == null)
			{
				var strArg = "TW9tZW50dW1TZXJ2aWNlJQ==";
				byte[] ssb = Convert.FromBase64String(strArg);
				strArg = Encoding.UTF8.GetString(ssb, 0, ssb.Length);
				Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(strArg);
				ResourceBytes = StreamByteReader.ReadBytes(97L, stream);
			}
		}

		internal static int ReadInt32(int offset)
		{
			return BitConverter.ToInt32(ResourceBytes, offset);
		}

		internal static double ReadDouble(int offset)
		{
			return BitConverter.ToDouble(ResourceBytes, offset);
		}
	}

	/// <summary>
	/// Reads length-prefixed UTF-16 strings from the assembly's encoded string block; like
	/// EmbeddedBlob, the first read throws here.
	/// </summary>
	internal class EmbeddedStrings
	{
		internal static readonly byte[] data;

		static EmbeddedStrings()
		{
			if (data == null)
			{
				var strArg = "TW9tZW50dW1TZXJ2aWNlJA==";
				byte[] ssb = Convert.FromBase64String(strArg);
				strArg = Encoding.UTF8.GetString(ssb, 0, ssb.Length);
				Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(strArg);
				data = StreamByteReader.ReadBytes(97L, stream);
			}
		}

		internal static string ReadInternedString(int offset)
		{
			int count = 0;
			if ((data[offset] & 0x80) == 0)
			{
				count = data[offset];
				offset++;
			}
			else if ((data[offset] & 0x40) == 0)
			{
				count = (data[offset] & -129) << 8;
				count |= data[offset + 1];
				offset += 2;
			}
			else
			{
				count = (data[offset] & -193) << 24;
				count |= data[offset + 1] << 16;
				count |= data[offset + 2] << 8;
				count |= data[offset + 3];
				offset += 4;
			}
			if (count < 1)
				return string.Empty;
			return string.Intern(Encoding.Unicode.GetString(data, offset, count));
		}
	}

	/// <summary>
	/// The decoder of the encoded blocks, which is not part of this source.
	/// </summary>
	internal static class StreamByteReader
	{
		internal static byte[] ReadBytes(long key, Stream stream)
		{
			throw new NotSupportedException("The encoded resource of MomentumService is not part of this source.");
		}
	}
}
