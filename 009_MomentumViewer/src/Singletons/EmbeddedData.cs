/*
 * Loads one manifest resource of the executing assembly into a byte array once, in the static
 * constructor, and serves typed values from it by byte offset. The int, long, float and double
 * readers decode with BitConverter in the machine's byte order. ReadBlockInto reads a length
 * prefix and copies that many bytes out. Offsets must leave enough bytes in the array, or the
 * reads throw.
 */
using System;
using System.IO;

namespace Singletons
{
    internal class EmbeddedData
    {
        internal static readonly byte[] ResourceBytes;

        internal readonly int reservedTag;

        static EmbeddedData()
        {
            if (ResourceBytes == null)
            {
                var strArg = "TW9tZW50dW1WaWV3ZXIl";
                byte[] ssb = Convert.FromBase64String(strArg);
                strArg = System.Text.Encoding.UTF8.GetString(ssb, 0, ssb.Length);
                // The resource name is the Base64 text above decoded as UTF-8.
                // StreamByteReader.ReadBytes turns that stream into the array every reader here
                // indexes.
                Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(strArg);
                ResourceBytes = StreamByteReader.ReadBytes(97L, stream);
            }
        }

        public EmbeddedData() { }

        internal static int ReadInt(int offset)
        {
            return BitConverter.ToInt32(ResourceBytes, offset);
        }

        internal static long ReadLong(int offset)
        {
            return BitConverter.ToInt64(ResourceBytes, offset);
        }

        internal static float ReadFloat(int offset)
        {
            return BitConverter.ToSingle(ResourceBytes, offset);
        }

        internal static double ReadDouble(int offset)
        {
            return BitConverter.ToDouble(ResourceBytes, offset);
        }

        internal static void ReadBlockInto(Array destination, int offset)
        {
            int count = 0;
            // A first byte below 0x80 is itself the count, from 0 to 127. A first byte of 10xxxxxx
            // starts a two-byte big-endian count with that top bit cleared: 0x81 0x02 gives 1<<8 |
            // 2 = 258. A first byte of 11xxxxxx starts a four-byte count with both top bits
            // cleared: 0xC0 0x00 0x01 0x00 gives 256.
            if ((ResourceBytes[offset] & 0x80) == 0)
            {
                count = ResourceBytes[offset];
                offset++;
            }
            else if ((ResourceBytes[offset] & 0x40) == 0)
            {
                count = (ResourceBytes[offset] & -129) << 8;
                count |= ResourceBytes[offset + 1];
                offset += 2;
            }
            else
            {
                count = (ResourceBytes[offset] & -193) << 24;
                count |= ResourceBytes[offset + 1] << 16;
                count |= ResourceBytes[offset + 2] << 8;
                count |= ResourceBytes[offset + 3];
                offset += 4;
            }
            // A zero count copies nothing. Otherwise count bytes go into destination from its
            // index 0, so destination must be a primitive array with room for at least that many
            // bytes.
            if (count < 1)
                return;
            Buffer.BlockCopy(ResourceBytes, offset, destination, 0, count);
        }
    }
}
