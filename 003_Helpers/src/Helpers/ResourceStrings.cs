/*
 * Holds a string table that the static constructor decodes once from an embedded manifest
 * resource. Entries are returned by byte offset as interned UTF-16 strings.
 */
namespace Helpers
{
	using System;
	using System.Runtime;
	using System.Reflection;
	using System.IO;
	using System.Text;

	/// <summary>
	/// String resource class.
	/// </summary>
	internal class ResourceStrings
	{
		// Decoded string resource bytes.
		internal static readonly byte[] Bytes;

		static ResourceStrings()
		{
			if (Bytes == null)
			{
				string string_1 = "TW9tZW50dW1Db250cm9sUGFuZWwk";
				byte[] buffer = Convert.FromBase64String(string_1);
				string_1 = System.Text.Encoding.UTF8.GetString(buffer, 0, buffer.Length);
				Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(string_1);
				Bytes = ResourceDecoder.Decode(97L, manifestResourceStream);
			}
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ResourceStrings()
		{
		}

		/// <summary>
		/// Get string
		/// </summary>
		/// <param name="StreamIndex">index</param>
		/// <returns>string</returns>
		internal static string ReadString(int StreamIndex)
		{
			// The offset points at a big-endian length prefix. A clear top bit gives one byte
			// (0–127), bits 10 give two bytes with 14 bits, and bits 11 give four bytes with 30
			// bits; for example, 0x81 0x02 gives 258.
			int length = 0;
			if ((Bytes[StreamIndex] & 0x80) == 0)
			{
				length = Bytes[StreamIndex];
				StreamIndex++;
			}
			else
			{
				if ((Bytes[StreamIndex] & 0x40) == 0)
				{
					length = (Bytes[StreamIndex] & ~0x80) << 8;
					length |= Bytes[StreamIndex + 1];
					StreamIndex += 2;
				}
				else
				{
					length = (Bytes[StreamIndex] & ~0xC0) << 24;
					length |= Bytes[StreamIndex + 1] << 16;
					length |= Bytes[StreamIndex + 2] << 8;
					length |= Bytes[StreamIndex + 3];
					StreamIndex += 4;
				}
			}

			if (length < 1)
			{
				return String.Empty;
			}
			
			// The length counts bytes, not characters, so 258 bytes yield 129 UTF-16 chars;
			// interning makes equal strings share one instance.
			var retVal = System.Text.Encoding.Unicode.GetString(Bytes, StreamIndex, length);
			return String.Intern(retVal); 
		}
	}
}
