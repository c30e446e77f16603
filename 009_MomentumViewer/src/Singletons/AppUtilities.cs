/*
 * Static helpers that take their string and number constants from StringTable and EmbeddedData
 * rather than literals, so every result depends on those resources matching the offsets used.
 * HexToText splits separated numeric text and turns each scaled number into a character.
 * ChunkedHexToText cuts text into fixed-size pieces, maps each through GetEntryIndex and joins the
 * formatted results with the same table separator. ComputeFileChecksum runs CRC32 over a file in
 * the GetExecutableDirectory folder and compares the formatted value with decoded table text. On a
 * nonzero comparison result or a missing file it shows a message box and calls ApplicationExiter.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace Singletons
{
    internal class AppUtilities
    {
        internal const string PayloadText = "386.391.2CB.21B.210.226.23C.294.386.391.2CB.339.457.533.3B2.42B.4A4.507.457.2AA.294.34F.4C5.44C.507.4A4.507.4F1.2AA.4DB.32E.386.344.344.528.436.51D.512.512.226.231.4FC.30D.4D0.344.4A4.4A4.4F1.25D.2CB.391.247.436.3D3.533.273.32E.3B2.512.391.302.4AF.4F1.3DE.391.478.4C5.53E.48E.3DE.226.441.457.478.247.4AF.478.273.512.4F1.2EC.4C5.32E.46D.365.23C.51D.339.4DB.4D0.247.1D9.4BA.4D0.42B.268.4BA.23C.386.499.247.21B.48E.441.4A4.2D6.32E.302.4E6.4BA.339.462.44C.4E6.483.370.42B.386.21B.210.48E.1D9.30D.344.323.4E6.48E.48E.226.499.4F1.4BA.2E1.323.302.512.226.53E.231.4FC.51D.48E.3A7.205.226.3D3.3B2.507.48E.436.457.2EC.457.4E6.4AF.34F.386.30D.210.2E1.231.4AF.37B.3BD.4C5.457.457.247.4A4.4F1.533.3A7.252.318.386.30D.528.3D3.441.34F.34F.231.30D.3C8.226.30D.226.2CB.32E.4BA.2CB.252.273.3A7.23C.478.4C5.30D.436.2F7.29F.294.205.34F.4C5.44C.507.4A4.507.4F1.2AA.294.2F7.528.4D0.4C5.4BA.457.4BA.4FC.2AA.2CB.37B.2CB.2D6.294.205.2F7.528.4D0.4C5.4BA.457.4BA.4FC.2AA.294.205.386.391.2CB.339.457.533.3B2.42B.4A4.507.457.2AA";
        internal const string DisplayName = "Momentum Viewer 1.0";
        internal const string ProductName = "MomentumViewer";
        internal const string BrandName = "Momentum";

        public AppUtilities() { }

        /// <summary>
        /// Passes the key, with whatever Holder0523 yields, to InstanceHolder053.Call and returns
        /// one element of the resulting array. The index comes from EmbeddedData, and indexing
        /// throws if it falls outside that array.
        /// </summary>
        internal static int GetEntryIndex(string key)
        {
                return InstanceHolder053.Call(Holder0523.Invoke(), key)[EmbeddedData.ReadInt(1388)];
        }

        internal static char ToChar(int code)
        {
                return SingletonHolder0502.Invoke(code);
        }

        internal static bool IsKnownPath(string path)
        {
                return StringMatcher.Invoke(path, StringTable.ReadString(2975));
        }

        internal static string ReadFileText(string fileName)
        {
                // The reader is handed to SingletonHolder0413.Call only after ReaderToEnd.Call
                // returns. If reading throws, that call is not reached, since there is no
                // try/finally.
                StreamReader sr = SingletonHolder0794.Invoke(fileName);
                string str = ReaderToEnd.Call(sr);
                SingletonHolder0413.Call(sr);
                return str;
        }

        internal static string HexToText(string hexText)
        {
                string xStr = hexText;
                // The separator array is sized from EmbeddedData. Only one slot is set, to the
                // char Holder0212 derives from table entry 3022; any other slots stay '\0'.
                char[] arr = CharArrayFactory.CreateCharArray(EmbeddedData.ReadInt(1392));
                arr[EmbeddedData.ReadInt(1396)] = Holder0212.Invoke(StringTable.ReadString(3022));
                string[] strArr = Holder0663.Call(xStr, arr);
                System.Text.StringBuilder sb = StringBuilderFactory.Invoke(StringHolder.Text);
                int length = strArr.Length;
                // Start, end margin and step all come from EmbeddedData, so they decide which
                // split pieces are decoded. Each chosen piece is parsed with table-given
                // NumberStyles and integer-divided, dropping any remainder, before ToChar makes it
                // a character.
                for (int n = EmbeddedData.ReadInt(1400); n <= length - EmbeddedData.ReadInt(1416); n += EmbeddedData.ReadInt(1412))
                {
                    StringBuilderAppender.Call(sb, ToChar(Holder0972.Invoke(strArr[n], (System.Globalization.NumberStyles)EmbeddedData.ReadInt(1404)) / EmbeddedData.ReadInt(1408)));
                }
                return SingletonHolder1432.Call(sb);
        }

        internal static string ChunkedHexToText(ref string hexText)
        {
                string strRet = string.Empty;
                int len = StringLength.Call(hexText);
                for (int n = EmbeddedData.ReadInt(1420); n <= len - EmbeddedData.ReadInt(1436); n += EmbeddedData.ReadInt(1432))
                {
                    // Each pass takes a substring of table-given length starting at n, looks it up
                    // through GetEntryIndex and multiplies the result by a factor from
                    // EmbeddedData.
                    int ii = GetEntryIndex(SingletonHolder0842.Call(hexText, n, EmbeddedData.ReadInt(1424))) * EmbeddedData.ReadInt(1428);
                    // The first piece becomes the whole result with no leading separator. Later
                    // pieces are appended after table entry 3022, the same text HexToText turns
                    // into its split character.
                    if (Holder0072.Invoke(strRet))
               {
                        // ii goes in by ref with a table format string. Whatever the call leaves
                        // in it is discarded, because the next pass recomputes ii.
                        strRet = SingletonHolder1112.Invoke(ref ii, StringTable.ReadString(3025));
                    }
                    else
               {
                        strRet = InstanceHolder18.Invoke(strRet, StringTable.ReadString(3022), SingletonHolder1112.Invoke(ref ii, StringTable.ReadString(3025)));
                    }
                }
                return strRet;
        }

        internal static string ComputeFileChecksum()
        {
                string rv = StringHolder.Text;
                string currCRC = StringHolder.Text;
                MomentumViewer.CRC32 ent = DefaultHolder069.Invoke();
                int iCRC = EmbeddedData.ReadInt(1440);
                string moduleName = PathCombiner.Invoke(Holder1273.Invoke(), StringTable.ReadString(3028));
                // The checked file is named by a table string and sits in the folder
                // GetExecutableDirectory returns. If SingletonHolder19 reports false, the else
                // branch shows a message and exits.
                if (SingletonHolder19.Invoke(moduleName))
                {
                    FileStream fs = Holder073.Invoke(moduleName, (FileMode)EmbeddedData.ReadInt(1444), (FileAccess)EmbeddedData.ReadInt(1448), (FileShare)EmbeddedData.ReadInt(1452), EmbeddedData.ReadInt(1456));
                    Stream stream2 = fs;
                    // The CRC32 object reads the opened stream to produce an int. fs is passed to
                    // Holder0572.Call straight afterwards, before any message box can appear.
                    iCRC = Holder0662.Call(ent, stream2);
                    Holder0572.Call(fs);

                    // The checksum is formatted with a table format string and compared against
                    // table text decoded by HexToText. The comparison's third argument is true
                    // whenever the EmbeddedData value is nonzero.
                    currCRC = Holder0332.Invoke(StringTable.ReadString(3071), iCRC);
                    rv = StringTable.ReadString(3084);
                    if (SingletonHolder0522.Invoke(currCRC, HexToText(rv), EmbeddedData.ReadInt(1460) != 0) != 0)
                    {
                        DialogResult dr = SingletonHolder0092.Invoke(HexToText(StringTable.ReadString(3147)), StringTable.ReadString(3451), (MessageBoxButtons)EmbeddedData.ReadInt(1464));
                        ApplicationExiter.Invoke();
                    }
                    // Reached after ApplicationExiter.Invoke as well, so callers still receive
                    // currCRC if that call returns.
                    return currCRC;
                }
                else
                {
                DialogResult dr2 = SingletonHolder0913.Invoke(HexToText(StringTable.ReadString(3490)), StringTable.ReadString(3451), (MessageBoxButtons)EmbeddedData.ReadInt(1468), (MessageBoxIcon)EmbeddedData.ReadInt(1472));
                    ApplicationExiter.Invoke();
                }
                // Only the missing-file branch gets here, where currCRC still holds
                // StringHolder.Text.
                return currCRC;
        }

        internal static string GetExecutableDirectory()
        {
            return Holder1273.Invoke();
        }

        internal static string GetResourceText()
        {
                return SharedInstanceHolder54.Invoke(StringTable.ReadString(3714));
        }

        internal static string GetLogFolder()
        {
            return Holder002.Invoke();
        }

        internal static string GetCommonDocumentsFolder()
        {
            // Both folder helpers pass a SpecialFolder value read from EmbeddedData to the same
            // Holder1153 call and differ only in the offset read.
            return Holder1153.Invoke((System.Environment.SpecialFolder)EmbeddedData.ReadInt(1476));
        }

        internal static string GetCommonAppDataFolder()
        {
            return Holder1153.Invoke((System.Environment.SpecialFolder)EmbeddedData.ReadInt(1480));
        }
    }
}
