/*
 * Loads a second manifest resource once, in the static constructor, and decodes length-prefixed
 * UTF-16 strings from it by byte offset. The prefix uses the same one-, two- or four-byte scheme
 * as EmbeddedData.ReadBlockInto.
 */
using System;
using System.Text;

namespace Singletons
{
    internal class StringTable
    {
        internal static readonly byte[] data;

        static StringTable()
        {
            if (data == null)
            {
                var strArg = "TW9tZW50dW1WaWV3ZXIk";
                byte[] ssb = Convert.FromBase64String(strArg);
                strArg = System.Text.Encoding.UTF8.GetString(ssb, 0, ssb.Length);
                System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(strArg);
                data = StreamByteReader.ReadBytes(97L, stream);
            }
        }

        public StringTable() { }

        internal static string ReadString(int offset)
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
            // A zero length returns string.Empty without decoding anything.
            if (count < 1)
                return string.Empty;
            // count is in bytes and each UTF-16 character takes two, so a prefix of 10 yields five
            // characters. Interning makes repeated reads of one offset return the same string
            // instance.
            string str = Encoding.Unicode.GetString(data, offset, count);
            return string.Intern(str);
        }
    }
}
