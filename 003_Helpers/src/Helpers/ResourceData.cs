namespace Helpers
{
	using System;
	using System.Runtime;
	using System.Reflection;
	using System.IO;
	using System.Text;

	/// <summary>
	/// Numeric resource data class.
	/// </summary>
	internal class ResourceData
	{
		internal readonly int Offset;
		
		// Decoded resource bytes.
		internal static readonly byte[] Bytes;

		/// <summary>
		/// Bytes are decoded once, per type, on first access. Every ReadXxx call indexes into this
		/// array.
		/// </summary>
		static ResourceData()
		{
			if (Bytes == null)
			{
				string string_1 = "TW9tZW50dW1Db250cm9sUGFuZWwl";
				byte[] buffer = Convert.FromBase64String(string_1);
				string_1 = System.Text.Encoding.UTF8.GetString(buffer, 0, buffer.Length);
				Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(string_1);
				// If the named resource is missing, the stream passed here may be null.
				Bytes = ResourceDecoder.Decode(97L, manifestResourceStream);
			}
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ResourceData()
		{
		}

		/// <summary>
		/// Get 32-bit signed integer 
		/// </summary>
		/// <param name="StreamIndex">index</param>
		/// <returns>32-bit signed integer</returns>
		internal static Int32 ReadInt32(int StreamIndex)
		{
			// The index is a byte offset, not a slot number. Values are read little-endian on x86,
			// so 4-byte reads sit at offsets spaced 4 apart, such as 8972 and 8976.
			return BitConverter.ToInt32(Bytes, StreamIndex);
		}

		/// <summary>
		/// Get 64-bit signed integer 
		/// </summary>
		/// <param name="StreamIndex">index</param>
		/// <returns>64-bit signed integer</returns>
		internal static Int64 ReadInt64(int StreamIndex)
		{
			return BitConverter.ToInt64(Bytes, StreamIndex);
		}

		/// <summary>
		/// Get single-precision floating-point 
		/// </summary>
		/// <param name="StreamIndex">index</param>
		/// <returns>single-precision floating-point</returns>
		internal static Single ReadSingle(int StreamIndex)
		{
			return BitConverter.ToSingle(Bytes, StreamIndex);
		}

		/// <summary>
		/// Get double-precision floating-point
		/// </summary>
		/// <param name="StreamIndex">index</param>
		/// <returns>double-precision floating-point</returns>
		internal static Double ReadDouble(int StreamIndex)
		{
			return BitConverter.ToDouble(Bytes, StreamIndex);
		}

		/// <summary>
		/// Read pooled bytes out into array
		/// </summary>
		/// <param name="bytes">Array to read into</param>
		/// <param name="StreamIndex">index</param>
		internal static void CopyBlock(System.Array bytes, int StreamIndex)
		{
			int length = 0;
			// This is the length prefix. When the top bit is clear, it is one byte holding a value
			// from 0 to 127.
			if ((Bytes[StreamIndex] & 0x80) == 0)
			{
				length = Bytes[StreamIndex];
				StreamIndex++;
			}
			else
			{
				// Prefix 10xxxxxx means two bytes with a 14-bit length. For example, 0x81 0x02
				// gives a length of 258.
				if ((Bytes[StreamIndex] & 0x40) == 0)
				{
					length = (Bytes[StreamIndex] & ~0x80) << 8;
					length |= Bytes[StreamIndex + 1];
					StreamIndex += 2;
				}
				else
				{
					// Prefix 11xxxxxx means four bytes with a 30-bit length.
					length = (Bytes[StreamIndex] & ~0xC0) << 24;
					length |= Bytes[StreamIndex + 1] << 16;
					length |= Bytes[StreamIndex + 2] << 8;
					length |= Bytes[StreamIndex + 3];
					StreamIndex += 4;
				}
			}

			// A zero length leaves the target array untouched.
			if (length < 1)
			{
				return;
			}
		
			// Bytes are copied to the start of the target array, so the target must hold at least
			// length bytes.
			Buffer.BlockCopy(Bytes, StreamIndex, bytes, 0, length); 
		}
	}
}
