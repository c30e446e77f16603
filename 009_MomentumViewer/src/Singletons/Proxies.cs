using System;
using System.Configuration;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MomentumViewer;

// The one-line call proxies of MomentumViewer, each the plain call its callers show.
namespace Singletons
{
    /// <summary>
    /// The decoder of the encoded resources; it is not part of this source.
    /// </summary>
    internal static class StreamByteReader
    {
        internal static byte[] ReadBytes(long key, Stream stream)
        {
            throw new NotSupportedException("The encoded resource of MomentumViewer is not part of this source.");
        }
    }

    /// <summary>
    /// A slot nothing assigns: null.
    /// </summary>
    internal static class StringHolder { internal static string Text; }

    // Texts, characters and numbers.
    internal static class InstanceHolder18 { internal static string Invoke(string a, string b, string c) => string.Concat(a, b, c); }
    internal static class StringLength { internal static int Call(string value) => value.Length; }
    internal static class SingletonHolder0842 { internal static string Call(string value, int start, int length) => value.Substring(start, length); }
    internal static class Holder0072 { internal static bool Invoke(string value) => string.IsNullOrEmpty(value); }
    internal static class StringMatcher { internal static bool Invoke(string value, string part) => value.Contains(part); }
    internal static class Holder0523 { internal static Encoding Invoke() => Encoding.ASCII; }
    internal static class InstanceHolder053 { internal static byte[] Call(Encoding encoding, string text) => encoding.GetBytes(text); }
    internal static class SingletonHolder0502 { internal static char Invoke(int code) => (char)code; }
    internal static class SingletonHolder1112 { internal static string Invoke(ref int value, string format) => value.ToString(format); }
    internal static class CharArrayFactory { internal static char[] CreateCharArray(int length) => new char[length]; }
    internal static class Holder0212 { internal static char Invoke(string value) => char.Parse(value); }
    internal static class Holder0663 { internal static string[] Call(string value, char[] separators) => value.Split(separators); }
    internal static class Holder0972 { internal static int Invoke(string value, NumberStyles style) => int.Parse(value, style); }
    internal static class StringBuilderFactory { internal static StringBuilder Invoke(string value) => new StringBuilder(value); }
    internal static class StringBuilderAppender { internal static void Call(StringBuilder builder, char value) => builder.Append(value); }
    internal static class SingletonHolder1432 { internal static string Call(StringBuilder builder) => builder.ToString(); }
    internal static class Holder0332 { internal static string Invoke(string format, int value) => string.Format(format, value); }
    internal static class SingletonHolder0522 { internal static int Invoke(string a, string b, bool ignoreCase) => string.Compare(a, b, ignoreCase); }

    // Files, folders and settings.
    internal static class PathCombiner { internal static string Invoke(string a, string b) => Path.Combine(a, b); }
    internal static class Holder1273 { internal static string Invoke() => Application.StartupPath; }
    internal static class Holder002 { internal static string Invoke() => Path.GetTempPath(); }
    internal static class Holder1153 { internal static string Invoke(Environment.SpecialFolder folder) => Environment.GetFolderPath(folder); }
    internal static class SingletonHolder19 { internal static bool Invoke(string path) => File.Exists(path); }
    internal static class Holder073 { internal static FileStream Invoke(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize) => new FileStream(path, mode, access, share, bufferSize); }
    internal static class Holder0572 { internal static void Call(FileStream stream) => stream.Close(); }
    internal static class SingletonHolder0794 { internal static StreamReader Invoke(string path) => new StreamReader(path); }
    internal static class ReaderToEnd { internal static string Call(StreamReader reader) => reader.ReadToEnd(); }
    internal static class SingletonHolder0413 { internal static void Call(StreamReader reader) => reader.Close(); }
    internal static class SharedInstanceHolder54 { internal static string Invoke(string key) => ConfigurationManager.AppSettings[key]; }
    internal static class DefaultHolder069 { internal static CRC32 Invoke() => new CRC32(); }
    internal static class Holder0662 { internal static int Call(CRC32 crc, Stream stream) => crc.GetCrc32(stream); }

    // Windows and messages.
    internal static class SingletonHolder0092 { internal static DialogResult Invoke(string text, string caption, MessageBoxButtons buttons) => MessageBox.Show(text, caption, buttons); }
    internal static class SingletonHolder0913 { internal static DialogResult Invoke(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) => MessageBox.Show(text, caption, buttons, icon); }
    internal static class ApplicationExiter { internal static void Invoke() => Application.Exit(); }
    internal static class SingletonHolder0793 { internal static Point Invoke(ScrollableControl control) => control.AutoScrollPosition; }

    // Threads, locks and events of the thumbnail scan.
    internal static class SingletonHolder0133 { internal static object Invoke() => new object(); }
    internal static class Holder079 { internal static void Invoke(object target, ref bool lockTaken) => Monitor.Enter(target, ref lockTaken); }
    internal static class SingletonHolder075 { internal static void Invoke(object target) => Monitor.Exit(target); }
    internal static class DefaultHolder140 { internal static Delegate Invoke(Delegate a, Delegate b) => Delegate.Combine(a, b); }
    internal static class SingletonHolder145 { internal static Delegate Invoke(Delegate a, Delegate b) => Delegate.Remove(a, b); }
    internal static class ThumbnailControllerEventHandlerCast { internal static ThumbnailControllerEventHandler ToThumbnailControllerEventHandler(Delegate value) => (ThumbnailControllerEventHandler)value; }
    internal static class ScanStateSetter { internal static void Invoke(ThumbnailController controller, bool scanning) => controller.IsScanning = scanning; }
    internal static class SingletonHolder1323 { internal static bool Invoke(ThumbnailController controller) => controller.CancelScanning; }
    internal static class SingletonHolder0122 { internal static Thread Invoke(ParameterizedThreadStart start) => new Thread(start); }
    internal static class InstanceHolder089 { internal static void Apply(Thread thread, bool background) => thread.IsBackground = background; }
    internal static class Holder022 { internal static void Apply(Thread thread, object state) => thread.Start(state); }
    internal static class StringBoolIntTupleArrayCast { internal static Tuple<string, bool, int>[] ToStringBoolIntTupleArray(object value) => (Tuple<string, bool, int>[])value; }
    internal static class TupleArrayLength { internal static int GetTupleArrayLength(Tuple<string, bool, int>[] array) => array.Length; }
    internal static class FilenameAccessor { internal static string Apply(Tuple<string, bool, int> entry) => entry.Item1; }
    internal static class Holder0623 { internal static bool Apply(Tuple<string, bool, int> entry) => entry.Item2; }
    internal static class SingletonHolder1004 { internal static int Apply(Tuple<string, bool, int> entry) => entry.Item3; }
    internal static class SingletonHolder0802 { internal static ThumbnailControllerEventArgs Invoke(string fileName) => new ThumbnailControllerEventArgs(fileName); }
    internal static class ThumbnailArgsFactory { internal static ThumbnailControllerEventArgs Invoke(string fileName, int index, bool isCine, int cineDuration) => new ThumbnailControllerEventArgs(fileName, index, isCine, cineDuration); }
    internal static class SingletonHolder0372 { internal static void Apply(ThumbnailControllerEventHandler handler, object sender, ThumbnailControllerEventArgs args) => handler(sender, args); }
}
