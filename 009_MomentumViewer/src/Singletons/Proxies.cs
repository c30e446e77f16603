/*
 * Each small static class forwards one framework or application call, so callers reach string
 * handling, file access, WinForms designer settings, locks and threads, database queries,
 * connection-string building and diagnostics through a single named method. Every method passes
 * its arguments on unchanged and returns the callee's result, so exceptions, null handling and
 * side effects are those of the wrapped member. Nothing here keeps state except the static text,
 * name-list and report fields and the file list that Holder037 copies from settings on first
 * access. Many classes offer Invoke, Call or Apply overloads that do the same thing, so callers
 * may use any of them.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MomentumViewer;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.EntityClient;
using System.Drawing.Imaging;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using BrightIdeasSoftware;
using DICOMSharp.Data;
using DICOMSharp.IO;
using DICOMSharp.Logging;
using MomentumIPC;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using PelvoNo;
using PelvoNo.Cloud;
using PelvoNo.Database;
using PelvoNo.Licensing;
using PelvoNo.Logging;
using LogLevel = PelvoNo.Logging.LogLevel;
using MomentumViewer.Properties;

// The one-line call proxies of MomentumViewer, each the plain call its callers show.
namespace Singletons
{
    /// <summary>
    /// The decoder of the encoded resources; it is not part of this source.
    /// </summary>
    internal static class StreamByteReader
    {
        /// <summary>
        /// ReadBytes always throws NotSupportedException without reading the key or the stream, so
        /// any caller expecting bytes fails at this call and must handle or avoid it.
        /// </summary>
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
    internal static class InstanceHolder18 { internal static string Invoke(string a, string b, string c) => string.Concat(a, b, c); internal static string Call(string a, string b, string c) => string.Concat(a, b, c); }
    /// <summary>
    /// All three names return value.Length, so a null value throws NullReferenceException instead
    /// of giving zero; test with Holder0072 first when the text may be null.
    /// </summary>
    internal static class StringLength { internal static int Call(string value) => value.Length; internal static int Invoke(string value) => value.Length; internal static int Apply(string value) => value.Length; }
    /// <summary>
    /// Substring throws ArgumentOutOfRangeException when start plus length passes the end; "ABCDEF"
    /// with start 2 and length 3 gives "CDE", and length 5 there would throw.
    /// </summary>
    internal static class SingletonHolder0842 { internal static string Call(string value, int start, int length) => value.Substring(start, length); }
    /// <summary>
    /// Both names give true for null and for "", but false for " ", because whitespace counts as
    /// content here.
    /// </summary>
    internal static class Holder0072 { internal static bool Invoke(string value) => string.IsNullOrEmpty(value); internal static bool Call(string value) => string.IsNullOrEmpty(value); }
    /// <summary>
    /// Contains compares ordinally and case-sensitively, is true for an empty part, and throws when
    /// value is null.
    /// </summary>
    internal static class StringMatcher { internal static bool Invoke(string value, string part) => value.Contains(part); }
    /// <summary>
    /// With this encoding, InstanceHolder053 turns every character above 127 into the byte for '?',
    /// so non-ASCII text does not survive a round trip.
    /// </summary>
    internal static class Holder0523 { internal static Encoding Invoke() => Encoding.ASCII; }
    /// <summary>
    /// With the ASCII encoding from Holder0523, each character becomes one byte: "AB" gives {65,
    /// 66}, and an empty text gives an empty array.
    /// </summary>
    internal static class InstanceHolder053 { internal static byte[] Call(Encoding encoding, string text) => encoding.GetBytes(text); }
    /// <summary>
    /// The cast keeps only the low 16 bits in the default unchecked context: 65 gives 'A', and
    /// 65601 (65536 + 65) also gives 'A'.
    /// </summary>
    internal static class SingletonHolder0502 { internal static char Invoke(int code) => (char)code; }
    /// <summary>
    /// The value comes by reference but is only read; format "X2" on 10 gives "0A", and "D4" on 7
    /// gives "0007".
    /// </summary>
    internal static class SingletonHolder1112 { internal static string Invoke(ref int value, string format) => value.ToString(format); }
    /// <summary>
    /// The new array is filled with '\0'; a length of zero gives an empty array, and a negative
    /// length throws OverflowException.
    /// </summary>
    internal static class CharArrayFactory { internal static char[] CreateCharArray(int length) => new char[length]; }
    /// <summary>
    /// char.Parse needs exactly one character: "a" gives 'a', while "ab" or "" throw
    /// FormatException and null throws ArgumentNullException.
    /// </summary>
    internal static class Holder0212 { internal static char Invoke(string value) => char.Parse(value); }
    /// <summary>
    /// Empty entries are kept: "a,,b" split on ',' gives "a", "" and "b"; a null or empty
    /// separators array splits on whitespace instead.
    /// </summary>
    internal static class Holder0663 { internal static string[] Call(string value, char[] separators) => value.Split(separators); }
    /// <summary>
    /// The style decides what text is accepted: with NumberStyles.HexNumber, "1F" gives 31 and
    /// "0x1F" throws FormatException; overflow past int.MaxValue throws OverflowException.
    /// </summary>
    internal static class Holder0972 { internal static int Invoke(string value, NumberStyles style) => int.Parse(value, style); }
    internal static class StringBuilderFactory { internal static StringBuilder Invoke(string value) => new StringBuilder(value); }
    internal static class StringBuilderAppender { internal static void Call(StringBuilder builder, char value) => builder.Append(value); }
    /// <summary>
    /// The overloads pick unrelated calls by argument type: a string argument to Invoke returns its
    /// folder ("C:\\a\\b.txt" gives "C:\\a"), while the same value typed as object returns the text
    /// unchanged.
    /// </summary>
    internal static class SingletonHolder1432 { internal static string Call(StringBuilder builder) => builder.ToString(); internal static string Invoke(string path) => Path.GetDirectoryName(path); internal static string Invoke(object value) => value.ToString(); internal static string Call(object value) => value.ToString(); }
    /// <summary>
    /// Holder0332 fills the {0} slot: format "{0:D3}" with 5 gives "005"; a format that names {1}
    /// throws FormatException, since only one value is given.
    /// </summary>
    internal static class Holder0332 { internal static string Invoke(string format, int value) => string.Format(format, value); internal static string Call(string format, string value) => string.Format(format, value); }
    /// <summary>
    /// The result is negative, zero or positive, comparing by the current culture; with ignoreCase
    /// true, "abc" and "ABC" compare as zero.
    /// </summary>
    internal static class SingletonHolder0522 { internal static int Invoke(string a, string b, bool ignoreCase) => string.Compare(a, b, ignoreCase); }

    // Files, folders and settings.
    internal static class PathCombiner { internal static string Invoke(string a, string b) => Path.Combine(a, b); internal static string Call(string a, string b) => string.Concat(a, b); }
    /// <summary>
    /// Both names return the folder of the executable, without a trailing separator.
    /// </summary>
    internal static class Holder1273 { internal static string Invoke() => Application.StartupPath; internal static string Call() => Application.StartupPath; }
    /// <summary>
    /// The temporary folder path ends with a separator, so a file name can be appended directly.
    /// </summary>
    internal static class Holder002 { internal static string Invoke() => Path.GetTempPath(); }
    internal static class Holder1153 { internal static string Invoke(Environment.SpecialFolder folder) => Environment.GetFolderPath(folder); }
    /// <summary>
    /// File.Exists returns false instead of throwing for null, empty or invalid paths and for files
    /// the process may not see.
    /// </summary>
    internal static class SingletonHolder19 { internal static bool Invoke(string path) => File.Exists(path); internal static bool Call(string path) => File.Exists(path); }
    /// <summary>
    /// The caller owns the returned stream and must close it, for example through Holder0572;
    /// bufferSize must be greater than zero.
    /// </summary>
    internal static class Holder073 { internal static FileStream Invoke(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize) => new FileStream(path, mode, access, share, bufferSize); }
    /// <summary>
    /// Close releases the file handle and the share lock taken when the stream was opened; later
    /// reads or writes on the stream throw ObjectDisposedException.
    /// </summary>
    internal static class Holder0572 { internal static void Call(FileStream stream) => stream.Close(); }
    /// <summary>
    /// The reader detects the encoding from a byte-order mark, otherwise reads UTF-8; a missing
    /// file throws FileNotFoundException, and the caller closes the reader through
    /// SingletonHolder0413.
    /// </summary>
    internal static class SingletonHolder0794 { internal static StreamReader Invoke(string path) => new StreamReader(path); internal static StreamReader Call(string path) => new StreamReader(path); }
    /// <summary>
    /// ReadToEnd reads from the current position to the end, so a second call on the same reader
    /// returns "".
    /// </summary>
    internal static class ReaderToEnd { internal static string Call(StreamReader reader) => reader.ReadToEnd(); }
    internal static class SingletonHolder0413 { internal static void Call(StreamReader reader) => reader.Close(); }
    /// <summary>
    /// The key goes to APPSettings.Get unchanged, and whatever it returns for an unknown key
    /// reaches the caller as is.
    /// </summary>
    internal static class SharedInstanceHolder54 { internal static string Invoke(string key) => APPSettings.Get(key); }
    internal static class DefaultHolder069 { internal static CRC32 Invoke() => new CRC32(); }
    /// <summary>
    /// A fresh CRC32 from DefaultHolder069 reads the given stream in GetCrc32, and the int it
    /// produces is returned unchanged.
    /// </summary>
    internal static class Holder0662 { internal static int Call(CRC32 crc, Stream stream) => crc.GetCrc32(stream); }

    // Windows and messages.
    internal static class SingletonHolder0092 { internal static DialogResult Invoke(string text, string caption, MessageBoxButtons buttons) => MessageBox.Show(text, caption, buttons); }
    internal static class SingletonHolder0913 { internal static DialogResult Invoke(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) => MessageBox.Show(text, caption, buttons, icon); }
    /// <summary>
    /// Application.Exit asks all message loops to end after the current handlers return; it does
    /// not leave the calling method, so code after the call still runs.
    /// </summary>
    internal static class ApplicationExiter { internal static void Invoke() => Application.Exit(); }
    /// <summary>
    /// AutoScrollPosition is negative once the control is scrolled: scrolled down by 120 pixels, Y
    /// reads -120.
    /// </summary>
    internal static class SingletonHolder0793 { internal static Point Invoke(ScrollableControl control) => control.AutoScrollPosition; }

    // Threads, locks and events of the thumbnail scan.
    internal static class SingletonHolder0133 { internal static object Invoke() => new object(); }
    /// <summary>
    /// lockTaken must be false on entry, or Monitor.Enter throws ArgumentException; it becomes true
    /// only when the lock is acquired, and only then should SingletonHolder075 release it.
    /// </summary>
    internal static class Holder079 { internal static void Invoke(object target, ref bool lockTaken) => Monitor.Enter(target, ref lockTaken); }
    /// <summary>
    /// Monitor.Exit from a thread that does not hold the lock throws SynchronizationLockException,
    /// so every exit must match an Enter on the same thread.
    /// </summary>
    internal static class SingletonHolder075 { internal static void Invoke(object target) => Monitor.Exit(target); }
    /// <summary>
    /// Combining with a null a returns b itself, so adding the first handler to an empty event
    /// works; the result needs a cast, such as ThumbnailControllerEventHandlerCast, to be stored
    /// back.
    /// </summary>
    internal static class DefaultHolder140 { internal static Delegate Invoke(Delegate a, Delegate b) => Delegate.Combine(a, b); }
    /// <summary>
    /// Delegate.Remove drops the last matching entry in the invocation list; removing the only
    /// handler gives null, so a raised event must be checked for null first.
    /// </summary>
    internal static class SingletonHolder145 { internal static Delegate Invoke(Delegate a, Delegate b) => Delegate.Remove(a, b); }
    /// <summary>
    /// The cast accepts null and throws InvalidCastException when the delegate is of another type.
    /// </summary>
    internal static class ThumbnailControllerEventHandlerCast { internal static ThumbnailControllerEventHandler ToThumbnailControllerEventHandler(Delegate value) => (ThumbnailControllerEventHandler)value; }
    internal static class ScanStateSetter { internal static void Invoke(ThumbnailController controller, bool scanning) => controller.IsScanning = scanning; }
    internal static class SingletonHolder1323 { internal static bool Invoke(ThumbnailController controller) => controller.CancelScanning; }
    /// <summary>
    /// The thread is created but not started; InstanceHolder089 sets whether it is a background
    /// thread and Holder022 starts it.
    /// </summary>
    internal static class SingletonHolder0122 { internal static Thread Invoke(ParameterizedThreadStart start) => new Thread(start); }
    /// <summary>
    /// A background thread does not keep the process alive, so the process can end while such a
    /// thread is still running.
    /// </summary>
    internal static class InstanceHolder089 { internal static void Apply(Thread thread, bool background) => thread.IsBackground = background; }
    /// <summary>
    /// Start hands state to the ParameterizedThreadStart as its only argument; starting the same
    /// thread twice throws ThreadStateException.
    /// </summary>
    internal static class Holder022 { internal static void Apply(Thread thread, object state) => thread.Start(state); }
    /// <summary>
    /// The thread state arrives as object and is cast back; a state of any other type throws
    /// InvalidCastException, and null passes through as null.
    /// </summary>
    internal static class StringBoolIntTupleArrayCast { internal static Tuple<string, bool, int>[] ToStringBoolIntTupleArray(object value) => (Tuple<string, bool, int>[])value; }
    internal static class TupleArrayLength { internal static int GetTupleArrayLength(Tuple<string, bool, int>[] array) => array.Length; }
    /// <summary>
    /// Each entry carries a text, a flag and a number, read through Item1, Item2 and Item3 by the
    /// three accessors here.
    /// </summary>
    internal static class FilenameAccessor { internal static string Apply(Tuple<string, bool, int> entry) => entry.Item1; }
    internal static class Holder0623 { internal static bool Apply(Tuple<string, bool, int> entry) => entry.Item2; }
    internal static class SingletonHolder1004 { internal static int Apply(Tuple<string, bool, int> entry) => entry.Item3; }
    internal static class SingletonHolder0802 { internal static ThumbnailControllerEventArgs Invoke(string fileName) => new ThumbnailControllerEventArgs(fileName); }
    /// <summary>
    /// The four arguments go to the event-args constructor in this order; SingletonHolder0802
    /// builds the one-argument form that carries only the file name.
    /// </summary>
    internal static class ThumbnailArgsFactory { internal static ThumbnailControllerEventArgs Invoke(string fileName, int index, bool isCine, int cineDuration) => new ThumbnailControllerEventArgs(fileName, index, isCine, cineDuration); }
    /// <summary>
    /// The handler is invoked directly on the calling thread; a null handler throws
    /// NullReferenceException, so an event with no subscribers must be checked before this call.
    /// </summary>
    internal static class SingletonHolder0372 { internal static void Apply(ThumbnailControllerEventHandler handler, object sender, ThumbnailControllerEventArgs args) => handler(sender, args); }

    // Assembly information of the About box.
    internal static class AssemblyProvider { internal static Assembly Call() => Assembly.GetExecutingAssembly(); }
    /// <summary>
    /// When the attribute is absent, an empty array comes back, never null, so ArrayLength must be
    /// above zero before element 0 is cast.
    /// </summary>
    internal static class Holder0953 { internal static object[] Invoke(Assembly assembly, Type type, bool inherit) => assembly.GetCustomAttributes(type, inherit); }
    /// <summary>
    /// Type.GetTypeFromHandle turns the handles of the following classes back into attribute types,
    /// such as typeof(AssemblyTitleAttribute).
    /// </summary>
    internal static class InstanceHolder16 { internal static Type Call(RuntimeTypeHandle handle) => Type.GetTypeFromHandle(handle); }
    internal static class ArrayLength { internal static int Get(object[] values) => values.Length; }
    internal static class AssemblyTitleAttributeTypeHandle { internal static RuntimeTypeHandle GetHandleOfAssemblyTitleAttribute() => typeof(AssemblyTitleAttribute).TypeHandle; }
    internal static class AssemblyDescriptionAttributeTypeHandle { internal static RuntimeTypeHandle GetHandleOfAssemblyDescriptionAttribute() => typeof(AssemblyDescriptionAttribute).TypeHandle; }
    internal static class AssemblyProductAttributeTypeHandle { internal static RuntimeTypeHandle GetHandleOfAssemblyProductAttribute() => typeof(AssemblyProductAttribute).TypeHandle; }
    internal static class AssemblyCopyrightAttributeTypeHandle { internal static RuntimeTypeHandle GetHandleOfAssemblyCopyrightAttribute() => typeof(AssemblyCopyrightAttribute).TypeHandle; }
    internal static class AssemblyCompanyAttributeTypeHandle { internal static RuntimeTypeHandle GetHandleOfAssemblyCompanyAttribute() => typeof(AssemblyCompanyAttribute).TypeHandle; }
    /// <summary>
    /// Every element returned by GetCustomAttributes for one attribute type is of that type, so
    /// each cast holds when the type handle matches.
    /// </summary>
    internal static class AssemblyTitleAttributeCast { internal static AssemblyTitleAttribute ToAssemblyTitleAttribute(object value) => (AssemblyTitleAttribute)value; }
    internal static class AssemblyDescriptionAttributeCast { internal static AssemblyDescriptionAttribute ToAssemblyDescriptionAttribute(object value) => (AssemblyDescriptionAttribute)value; }
    internal static class AssemblyProductAttributeCast { internal static AssemblyProductAttribute ToAssemblyProductAttribute(object value) => (AssemblyProductAttribute)value; }
    internal static class AssemblyCopyrightAttributeCast { internal static AssemblyCopyrightAttribute ToAssemblyCopyrightAttribute(object value) => (AssemblyCopyrightAttribute)value; }
    internal static class AssemblyCompanyAttributeCast { internal static AssemblyCompanyAttribute ToAssemblyCompanyAttribute(object value) => (AssemblyCompanyAttribute)value; }
    internal static class Holder1343 { internal static string Invoke(AssemblyTitleAttribute attribute) => attribute.Title; }
    internal static class DescriptionAccessor { internal static string Invoke(AssemblyDescriptionAttribute attribute) => attribute.Description; }
    internal static class SentinelHolder075 { internal static string Invoke(AssemblyProductAttribute attribute) => attribute.Product; }
    internal static class CopyrightAccessor { internal static string Invoke(AssemblyCopyrightAttribute attribute) => attribute.Copyright; }
    internal static class SingletonHolder0863 { internal static string Invoke(AssemblyCompanyAttribute attribute) => attribute.Company; }
    /// <summary>
    /// String != compares by ordinal value, so "a" != "A" is true and two nulls count as equal; the
    /// int overload compares numbers.
    /// </summary>
    internal static class Holder0043 { internal static bool Call(string a, string b) => a != b; internal static bool Invoke(string a, string b) => a != b; internal static bool Invoke(int a, int b) => a != b; }
    internal static class SingletonHolder0432 { internal static string Invoke(Assembly assembly) => assembly.CodeBase; }
    internal static class SingletonHolder094 { internal static string Invoke(Assembly assembly) => assembly.CodeBase; }
    /// <summary>
    /// Only the last extension is removed: "C:\\a\\b.tar.gz" gives "b.tar".
    /// </summary>
    internal static class SingletonHolder1055 { internal static string Call(string path) => Path.GetFileNameWithoutExtension(path); internal static string Invoke(string path) => Path.GetFileNameWithoutExtension(path); }
    internal static class Holder0872 { internal static string Invoke(string codeBase) => Uri.UnescapeDataString(new UriBuilder(codeBase).Path); }
    internal static class AssemblyInfoAccessor { internal static AssemblyName Invoke(Assembly assembly) => assembly.GetName(); }
    internal static class SharedInstanceHolder154 { internal static Version Call(AssemblyName name) => name.Version; }
    /// <summary>
    /// Version.ToString joins only the defined components with dots, so a version built from two
    /// numbers prints two parts.
    /// </summary>
    internal static class Holder146 { internal static string Invoke(Version version) => version.ToString(); }
    /// <summary>
    /// A new array holds only nulls; string.Concat in SingletonHolder1072 treats null parts as
    /// empty, so unfilled slots add nothing.
    /// </summary>
    internal static class StringArrayFactory { internal static string[] CreateStringArray(int length) => new string[length]; }
    internal static class InstanceHolder036 { internal static string Call() => Environment.NewLine; internal static string Invoke() => Environment.NewLine; }
    internal static class SingletonHolder1072 { internal static string Call(string[] parts) => string.Concat(parts); internal static string Invoke(string[] parts) => string.Concat(parts); }
    /// <summary>
    /// Process.Start opens a file or URL with its associated program and returns null when no new
    /// process is started.
    /// </summary>
    internal static class SingletonHolder0242 { internal static Process Call(string target) => Process.Start(target); }

    // Controls and forms (the About box's designer code).
    internal static class Holder0382 { internal static void Invoke(Control control, string text) => control.Text = text; }
    internal static class ControlTextAccessor { internal static LinkLabel.LinkCollection Invoke(LinkLabel label) => label.Links; }
    /// <summary>
    /// start and length mark the clickable characters of the label's text: for the text "Visit
    /// site", 6 and 4 make "site" the link, and linkData is what Holder1463 returns after a click.
    /// </summary>
    internal static class Holder1252 { internal static LinkLabel.Link Call(int start, int length, string linkData) => new LinkLabel.Link(start, length, linkData); }
    /// <summary>
    /// Add returns the index of the new link in the collection.
    /// </summary>
    internal static class SingletonHolder1115 { internal static int Invoke(LinkLabel.LinkCollection links, LinkLabel.Link link) => links.Add(link); }
    internal static class LinkAccessor { internal static LinkLabel.Link Invoke(LinkLabelLinkClickedEventArgs e) => e.Link; }
    internal static class Holder1463 { internal static object Invoke(LinkLabel.Link link) => link.LinkData; }
    /// <summary>
    /// KeyCode strips the modifier bits, so Ctrl+C reads as Keys.C.
    /// </summary>
    internal static class SingletonHolder28 { internal static Keys Invoke(KeyEventArgs e) => e.KeyCode; internal static Keys Call(KeyEventArgs e) => e.KeyCode; }
    /// <summary>
    /// Setting DialogResult on a form shown with ShowDialog closes that form, and ShowDialog
    /// returns the value set here.
    /// </summary>
    internal static class SingletonHolder0013 { internal static void Call(Form form, DialogResult result) => form.DialogResult = result; }
    /// <summary>
    /// IContainer is also IDisposable, so all three names do the same; a null argument throws
    /// NullReferenceException.
    /// </summary>
    internal static class Holder102 { internal static void Invoke(IContainer container) => container.Dispose(); internal static void Apply(IDisposable value) => value.Dispose(); internal static void Call(IDisposable value) => value.Dispose(); }
    internal static class TableLayoutPanelFactory { internal static TableLayoutPanel Call() => new TableLayoutPanel(); }
    internal static class PictureBoxFactory { internal static PictureBox Call() => new PictureBox(); }
    internal static class DefaultHolder126 { internal static Label Call() => new Label(); }
    internal static class TextBoxFactory { internal static TextBox Call() => new TextBox(); }
    internal static class SingletonHolder0532 { internal static Button Call() => new Button(); }
    internal static class LinkLabelFactory { internal static LinkLabel Call() => new LinkLabel(); }
    /// <summary>
    /// Each SuspendLayout must be matched by ResumeLayout, passing through KeyPreviewSetter; the
    /// counts nest, and layout runs again only after the last one is resumed.
    /// </summary>
    internal static class SingletonHolder1464 { internal static void Invoke(Control control) => control.SuspendLayout(); internal static void Call(Control control) => control.SuspendLayout(); }
    /// <summary>
    /// BeginInit and SingletonHolder148's EndInit bracket property settings so the component
    /// applies them together at EndInit.
    /// </summary>
    internal static class SingletonHolder90 { internal static void Invoke(ISupportInitialize value) => value.BeginInit(); }
    internal static class SingletonHolder148 { internal static void Invoke(ISupportInitialize value) => value.EndInit(); }
    /// <summary>
    /// Passing false defers layout, which Holder054 then performs once, so a batch of property
    /// changes costs one layout pass.
    /// </summary>
    internal static class KeyPreviewSetter { internal static void Invoke(Control control, bool performLayout) => control.ResumeLayout(performLayout); internal static void Call(Control control, bool performLayout) => control.ResumeLayout(performLayout); }
    internal static class Holder054 { internal static void Invoke(Control control) => control.PerformLayout(); }
    /// <summary>
    /// ColumnCount and RowCount in SentinelHolder046 give the grid size; ColumnStyles and RowStyles
    /// entries, added by SingletonHolder16 and Holder0602, size the columns and rows in order.
    /// </summary>
    internal static class ColumnCountSetter { internal static void Invoke(TableLayoutPanel panel, int count) => panel.ColumnCount = count; }
    internal static class SentinelHolder046 { internal static void Invoke(TableLayoutPanel panel, int count) => panel.RowCount = count; }
    internal static class ColumnStylesAccessor { internal static TableLayoutColumnStyleCollection Invoke(TableLayoutPanel panel) => panel.ColumnStyles; }
    internal static class Holder036 { internal static TableLayoutRowStyleCollection Invoke(TableLayoutPanel panel) => panel.RowStyles; }
    /// <summary>
    /// With SizeType.Percent, sizes share out the space: two columns of 50F each take half the
    /// width.
    /// </summary>
    internal static class SingletonHolder0594 { internal static ColumnStyle Call(SizeType type, float size) => new ColumnStyle(type, size); }
    internal static class SharedInstanceHolder150 { internal static RowStyle Call(SizeType type, float size) => new RowStyle(type, size); }
    internal static class SingletonHolder16 { internal static int Invoke(TableLayoutColumnStyleCollection styles, ColumnStyle style) => styles.Add(style); }
    internal static class Holder0602 { internal static int Invoke(TableLayoutRowStyleCollection styles, RowStyle style) => styles.Add(style); }
    internal static class SingletonHolder031 { internal static TableLayoutControlCollection Invoke(TableLayoutPanel panel) => panel.Controls; }
    /// <summary>
    /// The control is placed in the given column and row; -1 for either lets the panel take the
    /// next free cell.
    /// </summary>
    internal static class Holder1392 { internal static void Invoke(TableLayoutControlCollection controls, Control control, int column, int row) => controls.Add(control, column, row); }
    /// <summary>
    /// The control extends down over span rows, starting from its own row; a span below one throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    internal static class SingletonHolder040 { internal static void Invoke(TableLayoutPanel panel, Control control, int span) => panel.SetRowSpan(control, span); }
    internal static class SharedInstanceHolder18 { internal static void Invoke(Control control, DockStyle dock) => control.Dock = dock; }
    internal static class LocationSetter { internal static void Invoke(Control control, Point location) => control.Location = location; }
    internal static class SingletonHolder68 { internal static void Invoke(Control control, string name) => control.Name = name; internal static void Call(Control control, string name) => control.Name = name; }
    internal static class SingletonHolder72 { internal static void Invoke(Control control, Size size) => control.Size = size; }
    /// <summary>
    /// SharedInstanceHolder96 and Holder077 set TabIndex the same way, as SingletonHolder0982,
    /// TabStopSetter and LinkTabStopSetter do for TabStop, so the classes are interchangeable.
    /// </summary>
    internal static class SingletonHolder0972 { internal static void Invoke(Control control, int index) => control.TabIndex = index; }
    internal static class SharedInstanceHolder96 { internal static void Invoke(Control control, int index) => control.TabIndex = index; }
    internal static class SingletonHolder0982 { internal static void Invoke(Control control, bool tabStop) => control.TabStop = tabStop; }
    internal static class TabStopSetter { internal static void Invoke(Control control, bool tabStop) => control.TabStop = tabStop; }
    internal static class LinkTabStopSetter { internal static void Invoke(Control control, bool tabStop) => control.TabStop = tabStop; }
    internal static class Holder096 { internal static void Invoke(Control control, Padding margin) => control.Margin = margin; }
    /// <summary>
    /// A zero width or height in MaximumSize means no limit on that axis.
    /// </summary>
    internal static class Holder0942 { internal static void Invoke(Control control, Size size) => control.MaximumSize = size; }
    internal static class Holder068 { internal static void Invoke(Label label, ContentAlignment alignment) => label.TextAlign = alignment; }
    internal static class SingletonHolder1013 { internal static void Invoke(PictureBox box, Image image) => box.Image = image; }
    internal static class SingletonHolder48 { internal static Image Call() => MomentumViewer.Properties.Resources.m_logo; }
    internal static class Holder1383 { internal static void Invoke(PictureBox box, PictureBoxSizeMode mode) => box.SizeMode = mode; }
    internal static class Holder1043 { internal static void Invoke(TextBox box, bool multiline) => box.Multiline = multiline; }
    internal static class ControlTabSetter { internal static void Invoke(TextBox box, bool readOnly) => box.ReadOnly = readOnly; }
    /// <summary>
    /// The scroll bars show only when Holder1043 has made the box multiline.
    /// </summary>
    internal static class ScrollBarsSetter { internal static void Invoke(TextBox box, ScrollBars scrollBars) => box.ScrollBars = scrollBars; }
    internal static class Holder0133 { internal static void Invoke(Control control, AnchorStyles anchor) => control.Anchor = anchor; }
    /// <summary>
    /// On a modal form, clicking a button with a DialogResult sets the form's result and closes it
    /// without any click handler.
    /// </summary>
    internal static class Holder043 { internal static void Invoke(Button button, DialogResult result) => button.DialogResult = result; }
    /// <summary>
    /// Each call adds the handler once more, so subscribing twice makes it run twice per click.
    /// </summary>
    internal static class SingletonHolder0392 { internal static void Invoke(LinkLabel label, LinkLabelLinkClickedEventHandler handler) => label.LinkClicked += handler; }
    /// <summary>
    /// The accept button is clicked when Enter is pressed anywhere on the form, unless the focused
    /// control uses Enter itself.
    /// </summary>
    internal static class AutoScaleSetter { internal static void Call(Form form, IButtonControl button) => form.AcceptButton = button; }
    /// <summary>
    /// With AutoScaleMode.Font from AutoScaleModeSetter, the form scales its controls by the ratio
    /// of the current font size to these stored dimensions.
    /// </summary>
    internal static class SingletonHolder0113 { internal static void Call(ContainerControl control, SizeF dimensions) => control.AutoScaleDimensions = dimensions; }
    internal static class AutoScaleModeSetter { internal static void Call(ContainerControl control, AutoScaleMode mode) => control.AutoScaleMode = mode; }
    internal static class Holder0792 { internal static void Call(Form form, Size size) => form.ClientSize = size; }
    internal static class SingletonHolder0174 { internal static Control.ControlCollection Call(Control control) => control.Controls; internal static Control.ControlCollection Invoke(Control control) => control.Controls; }
    internal static class SharedInstanceHolder06 { internal static void Invoke(Control.ControlCollection controls, Control control) => controls.Add(control); }
    internal static class BorderStyleSetter { internal static void Call(Form form, FormBorderStyle style) => form.FormBorderStyle = style; }
    /// <summary>
    /// With KeyPreview true, the form's KeyDown, hooked up through SingletonHolder0892, sees keys
    /// before the focused control does.
    /// </summary>
    internal static class SingletonHolder1185 { internal static void Call(Form form, bool keyPreview) => form.KeyPreview = keyPreview; }
    internal static class SharedInstanceHolder36 { internal static void Call(Form form, bool maximizeBox) => form.MaximizeBox = maximizeBox; }
    internal static class SingletonHolder0573 { internal static void Call(Form form, bool minimizeBox) => form.MinimizeBox = minimizeBox; }
    internal static class SharedInstanceHolder20 { internal static void Call(Control control, Padding padding) => control.Padding = padding; }
    internal static class Holder056 { internal static void Call(Form form, bool showIcon) => form.ShowIcon = showIcon; }
    internal static class SingletonHolder0263 { internal static void Call(Form form, bool showInTaskbar) => form.ShowInTaskbar = showInTaskbar; }
    internal static class SingletonHolder1333 { internal static void Call(Form form, FormStartPosition position) => form.StartPosition = position; internal static void Apply(Form form, FormStartPosition position) => form.StartPosition = position; }
    /// <summary>
    /// Load fires once, before the form is first shown.
    /// </summary>
    internal static class SingletonHolder0843 { internal static void Call(Form form, EventHandler handler) => form.Load += handler; }
    internal static class SingletonHolder0892 { internal static void Call(Control control, KeyEventHandler handler) => control.KeyDown += handler; }

    // MainForm, its events and Launcher.
    internal static class DebuggerDetector { internal static void ThrowIfDebugged() { if (Debugger.IsAttached) throw new InvalidOperationException("MomentumViewer does not run under a debugger."); } }
    /// <summary>
    /// OrdinalIgnoreCase makes "ABC" equal "abc"; two nulls are equal, but null and "" are not.
    /// </summary>
    internal static class Holder101 { internal static bool Invoke(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
    internal static class Holder0202 { internal static OperatingSystem Invoke() => Environment.OSVersion; }
    internal static class InstanceHolder05 { internal static Version Apply(OperatingSystem os) => os.Version; }
    /// <summary>
    /// Major is the first component of the version, and the int-to-double overloads convert
    /// exactly.
    /// </summary>
    internal static class NumberConverter { internal static int Apply(Version version) => version.Major; internal static double Invoke(int value) => value; internal static double Call(int value) => value; }
    /// <summary>
    /// Both settings must be made before the first window is created;
    /// SetCompatibleTextRenderingDefault throws InvalidOperationException after that.
    /// </summary>
    internal static class Holder1412 { internal static void Invoke() => Application.EnableVisualStyles(); }
    internal static class Holder1142 { internal static void Invoke(bool compatible) => Application.SetCompatibleTextRenderingDefault(compatible); }
    internal static class SingletonHolder1443 { internal static Utils.CheckSettingsResult Invoke() => Utils.CheckSettings(); }
    internal static class SingletonHolder1254 { internal static Form Invoke() => new Form(); }
    internal static class SingletonHolder0212 { internal static void Apply(Form form, bool topMost) => form.TopMost = topMost; }
    internal static class SingletonHolder0533 { internal static void Apply(Form form, FormWindowState state) => form.WindowState = state; }
    /// <summary>
    /// The owner makes the box modal to that window and keeps it in front of it; with no owner, the
    /// box belongs to the active window.
    /// </summary>
    internal static class MessageDialog { internal static DialogResult Invoke(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) => MessageBox.Show(owner, text, caption, buttons, icon); }
    internal static class MessageBoxHolder { internal static DialogResult Invoke(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton) => MessageBox.Show(owner, text, caption, buttons, icon, defaultButton); }
    /// <summary>
    /// The name goes to the current thread, not to any window caption, and a thread's name can be
    /// set only once: a second call throws InvalidOperationException.
    /// </summary>
    internal static class ApplicationTitleSetter { internal static void Invoke(string title) => Thread.CurrentThread.Name = title; }
    /// <summary>
    /// The command line: its arguments after the program, the first of them the file to open.
    /// </summary>
    internal static class SingletonHolder1342 { internal static string[] Invoke() => Environment.GetCommandLineArgs(); internal static string[] Call() => Environment.GetCommandLineArgs(); }
    /// <summary>
    /// Element 0 of the command line is the program, so Length &gt; 1 means at least one real
    /// argument; this class and the two after it test the same thing.
    /// </summary>
    internal static class SharedInstanceHolder133 { internal static bool Apply(string[] args) => args.Length > 1; }
    internal static class SentinelHolder055 { internal static bool Invoke(string[] args) => args.Length > 1; }
    internal static class SharedInstanceHolder93 { internal static bool Call(string[] args) => args.Length > 1; }
    /// <summary>
    /// This is the opposite test: true when nothing follows the program name.
    /// </summary>
    internal static class EmptyValueChecker { internal static bool Call(string[] args) => args.Length < 2; }
    /// <summary>
    /// For "viewer.exe scan.dcm" the result is "scan.dcm"; with no argument it is "", never null.
    /// </summary>
    internal static class InstanceHolder085 { internal static string Invoke(string[] args) => args.Length > 1 ? args[1] : string.Empty; }
    /// <summary>
    /// Arguments are joined with single spaces, so an argument that itself holds a space cannot be
    /// told apart in the output; nothing is written when trace is false.
    /// </summary>
    internal static class SingletonHolder1375 { internal static void Apply(string[] args, bool trace) => Trace.WriteLineIf(trace, string.Join(" ", args)); }
    /// <summary>
    /// createdNew comes back false when a mutex of that name already exists, for example from
    /// another running instance; initiallyOwned gives ownership only when this call creates it.
    /// </summary>
    internal static class Holder080 { internal static Mutex Invoke(bool initiallyOwned, string name, ref bool createdNew) => new Mutex(initiallyOwned, name, out createdNew); }
    internal static class Holder133 { internal static MainForm Invoke() => new MainForm(); }
    /// <summary>
    /// Application.Run blocks until the form closes, then returns on the same thread.
    /// </summary>
    internal static class InstanceHolder106 { internal static void Invoke(Form form) => Application.Run(form); }
    /// <summary>
    /// GC.KeepAlive after Run keeps the mutex reachable until this point, so it is not collected
    /// and released while the window is open.
    /// </summary>
    internal static class SingletonHolder1244 { internal static void Invoke(Mutex mutex) => GC.KeepAlive(mutex); }

    // Service supervision and set-up (006's service and registry calls, the splash screen).
    internal static class SingletonHolder91 { internal static bool Invoke() => Environment.UserInteractive; }
    /// <summary>
    /// The ref parameter wraps an out parameter, so the caller's failed flag is always overwritten,
    /// whatever it held before; the next two classes work the same way.
    /// </summary>
    internal static class Holder107 { internal static bool Invoke(string service, ref bool failed) => MomentumTools.IsServiceInstalled(service, out failed); }
    internal static class SingletonHolder0902 { internal static bool Invoke(string service, ref bool failed) => MomentumTools.IsServiceRunning(service, out failed); }
    internal static class SharedInstanceHolder90 { internal static bool Invoke(string service, ref bool failed) => MomentumTools.IsServiceRunningLocal(service, out failed); }
    internal static class FileCopier2 { internal static void Invoke(string service, int timeoutMilliseconds) => MomentumTools.StartService(service, timeoutMilliseconds); }
    /// <summary>
    /// This class and FileCopier2 forward the same start call with the same timeout in
    /// milliseconds.
    /// </summary>
    internal static class SingletonHolder061 { internal static void Invoke(string service, int timeoutMilliseconds) => MomentumTools.StartService(service, timeoutMilliseconds); }
    internal static class SingletonHolder0834 { internal static void Invoke(string service, int timeoutMilliseconds) => MomentumTools.StopService(service, timeoutMilliseconds); }
    internal static class SingletonHolder45 { internal static string Invoke(string service) => MomentumTools.UninstallService(service); }
    internal static class Holder028 { internal static string Invoke(string serviceExe, bool uninstall) => MomentumTools.InstallDotNet40Service(serviceExe, uninstall); }
    internal static class SingletonHolder0644 { internal static string Invoke(string serviceExe, bool uninstall) => MomentumTools.InstallDotNet40Service(serviceExe, uninstall); }
    internal static class InstanceHolder032 { internal static string Invoke() => APPSettings.Get("ServiceName"); }
    /// <summary>
    /// The value read comes back through the out parameter; any success flag from GetRegStringValue
    /// is not returned.
    /// </summary>
    internal static class SingletonHolder146 { internal static string Invoke(string hive, string key, string valueName) { MomentumTools.GetRegStringValue(hive, key, valueName, out string value); return value; } }
    /// <summary>
    /// key and subKey are joined with a backslash: "Software\\A" and "B" give "Software\\A\\B"; the
    /// result is always 0, so it tells nothing of the outcome.
    /// </summary>
    internal static class SingletonHolder0382 { internal static int Invoke(string hive, string key, string subKey, string valueName, string value) { MomentumTools.SetRegStringValue(hive, key + "\\" + subKey, valueName, value); return 0; } }
    /// <summary>
    /// Convert.ToInt32 on a string gives 0 for null but throws FormatException for "" and
    /// OverflowException past the int range; "12" gives 12.
    /// </summary>
    internal static class IntegerConverter { internal static int Apply(string value) => Convert.ToInt32(value); internal static int Invoke(string value) => Convert.ToInt32(value); }
    /// <summary>
    /// The test short-circuits: an administrator gets true without a restart; otherwise the result
    /// is TryRestartElevated's only when restartElevated is true, and false when it is not.
    /// </summary>
    internal static class PermissionChecker { internal static bool Invoke(bool restartElevated, bool waitForExit, string[] args) => WindowsAccountUtils.IsAdministrator() || restartElevated && Utils.TryRestartElevated(args); }
    /// <summary>
    /// Names stays null until something assigns it, so readers must check for null.
    /// </summary>
    internal static class NameListHolder104 { internal static string[] Names; }
    /// <summary>
    /// The list is copied from the FileList setting when Holder037 is first used, so later edits
    /// here do not reach the setting; a null setting makes that first use throw
    /// TypeInitializationException, and every later use throws it again.
    /// </summary>
    internal static class Holder037 { internal static System.ComponentModel.BindingList<string> Names = new System.ComponentModel.BindingList<string>(System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<string>(MomentumViewer.Properties.Settings.Default.FileList))); }
    internal static class ReportHolder066 { internal static PelvoNo.Utils.DICOMSR Report; }
    internal static class Holder0822 { internal static void Invoke(string text) => SplashScreenThreaded.SplashScreen.UpdateStatusText(text); }
    internal static class SingletonHolder035 { internal static void Invoke(string text, SplashScreenThreaded.TypeOfMessage type) => SplashScreenThreaded.SplashScreen.ShowModalSplashMessage(text, type); }
    /// <summary>
    /// Every occurrence is replaced: "Remove %N of %N" with "%N" and "3" gives "Remove 3 of 3"; an
    /// empty placeholder throws ArgumentException.
    /// </summary>
    internal static class SentinelHolder103 { internal static string Apply(string prompt, string placeholder, string value) => prompt.Replace(placeholder, value); }
    internal static class SharedInstanceHolder128 { internal static bool Invoke(string text, string yesText, string noText, bool focusYes) => SplashScreenThreaded.SplashScreen.ShowYesNoSplashMessage(text, yesText, noText, focusYes); }
    internal static class ExceptionMessageFormatter { internal static string Apply(Exception ex) => ex.Message; internal static string Call(Exception ex) => ex.Message; internal static string GetText(Exception ex) => ex.Message; }
    /// <summary>
    /// InnerException is null when the exception wraps nothing, so walking the chain ends on null.
    /// </summary>
    internal static class SingletonHolder0094 { internal static Exception Apply(Exception ex) => ex.InnerException; }
    internal static class SingletonHolder0772 { internal static void Invoke() => CryptoLicenseTools.StopTools(); }
    internal static class SingletonHolder130 { internal static void Invoke() => CryptoLicenseTools.InitTools(); }
    /// <summary>
    /// Each call adds the handler again, so registering twice makes progress arrive twice.
    /// </summary>
    internal static class Holder072 { internal static void Invoke(LicenseProgressEvent handler) => CryptoLicenseTools.ProgressEventHandler += handler; }
    /// <summary>
    /// Null parts count as empty, so the result is never null.
    /// </summary>
    internal static class InstanceHolder096 { internal static string Invoke(string a, string b, string c, string d) => string.Concat(a, b, c, d); }

    // Event lists (ObjectListView) and the layout of the main window.
    internal static class SharedInstanceHolder120 { internal static bool Call(Control control) => control.InvokeRequired; }
    /// <summary>
    /// Control.Invoke runs the delegate on the control's thread, blocks the caller until it ends,
    /// and returns its result.
    /// </summary>
    internal static class InvokeDispatcher { internal static object Call(Control control, Delegate method) => control.Invoke(method); }
    /// <summary>
    /// This class and the next three build the same data source type for different event kinds,
    /// each bound to the list, invoke target and size given.
    /// </summary>
    internal static class Holder031 { internal static CircularBufferFastObjectListDataSource<DICOMServiceIPCEvent<IPCCommandResponse>> Call(FastObjectListView list, ISynchronizeInvoke invoke, int size) => new CircularBufferFastObjectListDataSource<DICOMServiceIPCEvent<IPCCommandResponse>>(list, invoke, size); }
    internal static class DefaultHolder022 { internal static CircularBufferFastObjectListDataSource<MomentumServiceIPCEvent<IPCCommandResponse>> Call(FastObjectListView list, ISynchronizeInvoke invoke, int size) => new CircularBufferFastObjectListDataSource<MomentumServiceIPCEvent<IPCCommandResponse>>(list, invoke, size); }
    internal static class SharedInstanceHolder27 { internal static CircularBufferFastObjectListDataSource<HL7ServiceIPCEvent<IPCCommandResponse>> Call(FastObjectListView list, ISynchronizeInvoke invoke, int size) => new CircularBufferFastObjectListDataSource<HL7ServiceIPCEvent<IPCCommandResponse>>(list, invoke, size); }
    internal static class ItemColumnFactory { internal static CircularBufferFastObjectListDataSource<DatabaseLogEvent<IPCCommandResponse>> Call(FastObjectListView list, ISynchronizeInvoke invoke, int size) => new CircularBufferFastObjectListDataSource<DatabaseLogEvent<IPCCommandResponse>>(list, invoke, size); }
    internal static class SharedInstanceHolder131 { internal static OLVColumn Call() => new OLVColumn(); }
    /// <summary>
    /// The source sorts its items by the column in the order given; SingletonHolder1253 and
    /// SingletonHolder022 set the list's own Sorting property instead.
    /// </summary>
    internal static class SingletonHolder157 { internal static void Invoke(FastObjectListDataSource source, OLVColumn column, SortOrder order) => source.Sort(column, order); }
    internal static class SingletonHolder1253 { internal static void Invoke(ListView list, SortOrder order) => list.Sorting = order; }
    internal static class SingletonHolder022 { internal static void Invoke(ListView list, SortOrder order) => list.Sorting = order; }
    internal static class InstanceHolder024 { internal static bool Invoke(CheckBox box) => box.Checked; }
    internal static class SingletonHolder139 { internal static void Invoke(FastObjectListView list, FastObjectListDataSource source) => list.VirtualListDataSource = source; }
    internal static class Holder077 { internal static void Invoke(Control control, int index) => control.TabIndex = index; }
    internal static class SingletonHolder0202 { internal static void Invoke(ListView list, bool fullRowSelect) => list.FullRowSelect = fullRowSelect; }
    internal static class SentinelHolder028 { internal static void Invoke(ListView list, View view) => list.View = view; }
    internal static class Holder154 { internal static void Invoke(ListView list, ImageList images) => list.SmallImageList = images; }
    internal static class SentinelHolder080 { internal static void Invoke(ListView list, ImageList images) => list.LargeImageList = images; }
    /// <summary>
    /// The callback runs later on a pool thread; true means it was queued, and an exception left
    /// unhandled in it ends the process.
    /// </summary>
    internal static class SingletonHolder020 { internal static bool Call(WaitCallback callback) => ThreadPool.QueueUserWorkItem(callback); }
    internal static class Holder0762 { internal static void Invoke(Control control, bool visible) => control.Visible = visible; }
    internal static class SentinelDefaultHolder067 { internal static int Invoke(Control control) => control.Left; }
    internal static class SharedInstanceHolder14 { internal static void Invoke(Control control, int left) => control.Left = left; }
    internal static class InstanceHolder104 { internal static int Invoke(Control control) => control.Width; internal static int Call(Control control) => control.Width; }
    internal static class InstanceHolder081 { internal static bool Invoke(CheckBox box) => box.Checked; internal static bool Call(CheckBox box) => box.Checked; }
    internal static class SingletonHolder0333 { internal static void Apply(Control control, Image image) => control.BackgroundImage = image; }
    internal static class BlendPanelImageSetter { internal static void Apply(BlendPanel panel, Image image) => panel.BlendImage = image; }
    internal static class Holder1503 { internal static void Apply(BlendPanel panel, float progress) => panel.Progress = progress; }

    // The study grid and its columns.
    internal static class Holder0712 { internal static DataGridViewColumnCollection Call(DataGridView grid) => grid.Columns; }
    internal static class InstanceHolder148 { internal static int Call(DataGridViewColumnCollection columns) => columns.Count; }
    internal static class SingletonHolder1512 { internal static IEnumerator Call(DataGridViewColumnCollection columns) => columns.GetEnumerator(); }
    internal static class SentinelHolder118 { internal static bool Call(IEnumerator enumerator) => enumerator.MoveNext(); }
    /// <summary>
    /// GetEnumerator, MoveNext and Current make up a foreach by hand: MoveNext must return true
    /// before Current is read, and after it returns false, Current throws.
    /// </summary>
    internal static class SentinelHolder084 { internal static object Call(IEnumerator enumerator) => enumerator.Current; }
    internal static class DataGridViewColumnCast { internal static DataGridViewColumn ToDataGridViewColumn(object value) => (DataGridViewColumn)value; }
    /// <summary>
    /// The as cast returns null for an enumerator that does not implement IDisposable, so the
    /// disposal step must skip null.
    /// </summary>
    internal static class DisposableAsCast { internal static IDisposable AsDisposable(object value) => value as IDisposable; }
    internal static class ColumnNameAccessor { internal static string Call(DataGridViewColumn column) => column.Name; }
    internal static class HeaderSetter { internal static void Call(DataGridViewColumn column, string text) => column.HeaderText = text; }
    internal static class Holder0793 { internal static int Call(DataGridViewColumn column) => column.Index; }
    /// <summary>
    /// The int becomes an enum value without a check: 16 selects Fill and 1 selects None.
    /// </summary>
    internal static class ColumnStyler { internal static void Call(DataGridViewColumn column, int mode) => column.AutoSizeMode = (DataGridViewAutoSizeColumnMode)mode; }
    internal static class SingletonHolder0144 { internal static void Call(DataGridViewColumn column, bool visible) => column.Visible = visible; }
    internal static class SingletonHolder027 { internal static bool Call(DataGridViewColumn column) => column.Visible; }
    /// <summary>
    /// A width below the column's MinimumWidth throws ArgumentOutOfRangeException.
    /// </summary>
    internal static class WidthSetter { internal static void Call(DataGridViewColumn column, int width) => column.Width = width; }
    internal static class SingletonHolder132 { internal static int Call(DataGridViewColumn column) => column.Width; }
    /// <summary>
    /// An index outside 0 to Count minus 1, with Count from InstanceHolder148, throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    internal static class InstanceHolder031 { internal static DataGridViewColumn Call(DataGridViewColumnCollection columns, int index) => columns[index]; }
    /// <summary>
    /// Convert.ToInt32 rounds halves to even: 2.5 gives 2, 3.5 gives 4, and 2.6 gives 3.
    /// </summary>
    internal static class SingletonHolder87 { internal static int Invoke(double value) => Convert.ToInt32(value); internal static int Call(double value) => Convert.ToInt32(value); }
    /// <summary>
    /// The size comes by reference and only its Width is read; with SingletonHolder87, a width of
    /// 100 times 1.25 gives 125.0 and then 125.
    /// </summary>
    internal static class InstanceHolder055 { internal static double Invoke(ref SizeF scale) => scale.Width; internal static double Call(ref SizeF scale) => scale.Width; }
    internal static class SingletonHolder82 { internal static int Call(SplitContainer container) => container.SplitterDistance; internal static int Invoke(SplitContainer container) => container.SplitterDistance; }
    /// <summary>
    /// A distance outside the range the two panels' minimum sizes allow throws, so the value should
    /// be clamped first.
    /// </summary>
    internal static class Holder0132 { internal static void Invoke(SplitContainer container, int distance) => container.SplitterDistance = distance; }

    // Files, texts and times.
    internal static class SharedInstanceHolder119 { internal static string Invoke(string path) => Path.GetDirectoryName(path); }
    internal static class SingletonHolder1075 { internal static bool Invoke(string archivePath, string extractedPath) => GZipManipulator.Decompress(archivePath, extractedPath); }
    /// <summary>
    /// File.Delete does not throw when the file is missing, but throws DirectoryNotFoundException
    /// when its folder is missing.
    /// </summary>
    internal static class SingletonHolder054 { internal static void Invoke(string path) => File.Delete(path); }
    internal static class Holder0902 { internal static bool Invoke(string path) => File.Exists(path); }
    /// <summary>
    /// Directory.Exists is false for a path that names a file.
    /// </summary>
    internal static class Holder0273 { internal static bool Call(string path) => Directory.Exists(path); internal static bool Invoke(string path) => Directory.Exists(path); }
    internal static class Holder1532 { internal static DialogResult Invoke(string text) => MessageBox.Show(text); internal static DialogResult Call(string text) => MessageBox.Show(text); }
    internal static class SingletonHolder27 { internal static DialogResult Call(string text, string caption) => MessageBox.Show(text, caption); }
    internal static class Holder0742 { internal static DICOMData Invoke() => new DICOMData(); }
    internal static class Holder125 { internal static bool Call(DICOMData data, string path, bool allowSeek, SubscribableListener listener) => DICOMReader.readDICOMFile(data, path, allowSeek, listener); }
    internal static class SentinelDefaultHolder111 { internal static void Call(MomentumViewerPane pane) => pane.ClearImages(); }
    /// <summary>
    /// Images are appended to the pane in call order; SentinelDefaultHolder111 clears them first so
    /// a new series does not mix with the old.
    /// </summary>
    internal static class SingletonHolder0673 { internal static void Call(MomentumViewerPane pane, DICOMData data) => pane.AddImage(data); }
    internal static class SingletonHolder37 { internal static Type Call(Exception ex) => ex.GetType(); }
    internal static class BooleanParser { internal static string Invoke(object value, bool trim) => DBUtils.GetDbString(value, trim); }
    /// <summary>
    /// The date and the time are joined by a space and trimmed, then parsed against three exact
    /// formats: an eight-digit date with an empty time gives midnight, adding a six-digit time sets
    /// the clock, and a fraction after the time gives sub-seconds; any other shape, such as a
    /// four-digit time, gives DateTime.MinValue.
    /// </summary>
    internal static class Holder018 { internal static DateTime Invoke(string date, string time) => DateTime.TryParseExact((date + " " + time).Trim(), new[] { "yyyyMMdd", "yyyyMMdd HHmmss", "yyyyMMdd HHmmss.FFFFFF" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value) ? value : DateTime.MinValue; }
    internal static class Holder0443 { internal static DateTime Invoke() => DateTime.Now; }
    /// <summary>
    /// Date keeps the day and sets the time to midnight.
    /// </summary>
    internal static class StringRefFormatter { internal static DateTime Invoke(ref DateTime value) => value.Date; }
    /// <summary>
    /// The difference is negative when end comes before start.
    /// </summary>
    internal static class SingletonHolder0353 { internal static TimeSpan Invoke(DateTime end, DateTime start) => end - start; }
    /// <summary>
    /// FromSeconds keeps only millisecond precision, and NaN throws ArgumentException.
    /// </summary>
    internal static class InstanceHolder011 { internal static TimeSpan Invoke(double seconds) => TimeSpan.FromSeconds(seconds); }
    internal static class Holder0432 { internal static TimeSpan Invoke(double seconds) => TimeSpan.FromSeconds(seconds); }
    internal static class SharedInstanceHolder37 { internal static bool Invoke(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
    internal static class Holder0353 { internal static string Invoke(string name) => Path.GetFileNameWithoutExtension(name); }
    /// <summary>
    /// A start equal to the length gives ""; one beyond it throws ArgumentOutOfRangeException.
    /// </summary>
    internal static class Holder027 { internal static string Invoke(string value, int start) => value.Substring(start); }
    internal static class SingletonHolder123 { internal static void Invoke(LinkLabel.Link link, string name) => link.Name = name; }
    internal static class LinkTagSetter { internal static void Invoke(LinkLabel.Link link, object data) => link.LinkData = data; }
    /// <summary>
    /// Clear removes the controls without disposing them, so removed controls must be disposed
    /// separately.
    /// </summary>
    internal static class ControlRemover { internal static void Invoke(Control.ControlCollection controls) => controls.Clear(); }
    internal static class TempFileNamer { internal static ImageFormat Invoke() => ImageFormat.Jpeg; internal static ImageFormat Call() => ImageFormat.Jpeg; }
    internal static class SingletonHolder1363 { internal static ImageFormat Call() => ImageFormat.Jpeg; }
    /// <summary>
    /// An eight-digit date string becomes the current culture's short date; any other input, null
    /// included, comes back unchanged.
    /// </summary>
    internal static class ValueFormatter { internal static string Call(string date) => DateTime.TryParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value) ? value.ToShortDateString() : date; }
    /// <summary>
    /// The text is put inside double quotes; a null text gives two quotes with nothing between.
    /// </summary>
    internal static class StringWrapper { internal static string Call(string text) => "\"" + text + "\""; }
    /// <summary>
    /// WriteAllText replaces any existing file and writes UTF-8 without a byte-order mark.
    /// </summary>
    internal static class SingletonHolder1383 { internal static void Call(string path, string text) => File.WriteAllText(path, text); }
    internal static class StreamEndCheck { internal static bool Invoke(StreamReader reader) => reader.EndOfStream; }
    /// <summary>
    /// ReadLine strips the line ending and returns null at the end, which StreamEndCheck reports in
    /// advance.
    /// </summary>
    internal static class LineReader { internal static string Invoke(StreamReader reader) => reader.ReadLine(); }
    internal static class InstanceHolder097 { internal static void Invoke(System.Collections.Generic.List<string> lines, string line) => lines.Add(line); }
    /// <summary>
    /// Clear empties the list but keeps its capacity.
    /// </summary>
    internal static class SingletonHolder113 { internal static void Invoke(System.Collections.Generic.List<string> lines) => lines.Clear(); }
    /// <summary>
    /// Both names return the shared application-data folder for all users; SingletonHolder007
    /// returns the current user's roaming one.
    /// </summary>
    internal static class SingletonHolder1252 { internal static string Invoke() => Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); internal static string GetValue() => Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); }
    internal static class SingletonHolder007 { internal static string GetValue() => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); }

    // Controls of the main window.
    internal static class InstanceHolder13 { internal static void Invoke(System.Windows.Forms.Timer timer) => timer.Start(); }
    /// <summary>
    /// A Windows Forms timer raises Tick on the UI thread, and Stop ends further ticks.
    /// </summary>
    internal static class InstanceHolder131 { internal static void Call(System.Windows.Forms.Timer timer) => timer.Stop(); }
    internal static class Holder137 { internal static void Invoke(Control control, int height) => control.Height = height; internal static void Call(Control control, int height) => control.Height = height; }
    /// <summary>
    /// Math.Round rounds halves to even: 2.5 gives 2 and 3.5 gives 4.
    /// </summary>
    internal static class SingletonHolder1263 { internal static double Call(double value) => Math.Round(value); internal static double Invoke(double value) => Math.Round(value); }
    internal static class SharedInstanceHolder42 { internal static Font Invoke(Control control) => control.Font; }
    /// <summary>
    /// The new font takes the given style in place of the old one: Bold on an italic font gives a
    /// font that is bold only.
    /// </summary>
    internal static class SingletonHolder1032 { internal static Font Call(Font font, FontStyle style) => new Font(font, style); }
    internal static class FontProperty { internal static void Invoke(Control control, Font font) => control.Font = font; }
    internal static class FontChecker { internal static bool Call(Font font) => font.Bold; }
    /// <summary>
    /// The number picks the check state: 0 Unchecked, 1 Checked, 2 Indeterminate; Convert.ToInt32
    /// turns a null state into 0 and true into 1.
    /// </summary>
    internal static class SharedInstanceHolder108 { internal static void Invoke(CheckBox box, object state) => box.CheckState = (CheckState)Convert.ToInt32(state); internal static void Call(CheckBox box, int state) => box.CheckState = (CheckState)state; }
    internal static class ToggleHolder { internal static void Call(CheckBox box, bool value) => box.Checked = value; }
    internal static class SharedInstanceHolder130 { internal static bool Invoke(CheckBox box) => box.Checked; }
    internal static class SharedInstanceHolder100 { internal static DialogResult Invoke(CommonDialog dialog) => dialog.ShowDialog(); }
    /// <summary>
    /// SelectedPath is empty when the user chose nothing.
    /// </summary>
    internal static class SingletonHolder0234 { internal static string Invoke(FolderBrowserDialog dialog) => dialog.SelectedPath; }
    internal static class SingletonHolder0503 { internal static bool Invoke(ToolStripMenuItem item) => item.Checked; }
    internal static class SharedInstanceHolder68 { internal static void Invoke(ToolStripMenuItem item, bool value) => item.Checked = value; }
    internal static class SharedInstanceHolder56 { internal static void Invoke(ToolStripMenuItem item, bool value) => item.Enabled = value; }
    internal static class SharedInstanceHolder125 { internal static void Call(ToolStripItem item, bool visible) => item.Visible = visible; }
    internal static class SingletonHolder0222 { internal static void Invoke(PopupNotifierCollection notifiers) => notifiers.Popup(); }
    /// <summary>
    /// ShowDialog blocks until the form closes; a form closed this way is not disposed, so the
    /// caller disposes it.
    /// </summary>
    internal static class Holder098 { internal static DialogResult Invoke(Form form) => form.ShowDialog(); internal static DialogResult Call(Form form) => form.ShowDialog(); }
    internal static class Holder0313 { internal static ExcelConfigForm Call() => new ExcelConfigForm(); }
    internal static class SingletonHolder1275 { internal static void Invoke(ExcelConfigForm form, string text) => form.ConfigText = text; }
    internal static class DefaultHolder128 { internal static Form Invoke() => new RegistrationForm(); }
    /// <summary>
    /// Save writes user-scoped settings to the user's configuration file.
    /// </summary>
    internal static class SharedInstanceHolder34 { internal static void Invoke() => Settings.Default.Save(); }
    internal static class SharedInstanceHolder146 { internal static void Call(SendImagesForm form, bool emailWasLastUsed, string lastEmail, string lastPhone, bool emailDisabled) => form.SetValues(emailWasLastUsed, lastEmail, lastPhone, emailDisabled); }
    /// <summary>
    /// The cast needs the event to carry HandledMouseEventArgs, as mouse-wheel events do; other
    /// argument types throw InvalidCastException.
    /// </summary>
    internal static class HandledMouseEventArgsCast { internal static HandledMouseEventArgs ToHandledMouseEventArgs(EventArgs e) => (HandledMouseEventArgs)e; }
    /// <summary>
    /// Handled set to true stops the control's own handling of the wheel event, such as scrolling.
    /// </summary>
    internal static class SharedInstanceHolder78 { internal static void Call(HandledMouseEventArgs e, bool handled) => e.Handled = handled; }

    // The database (006's DBUtils) and the background poll.
    internal static class Holder0562 { internal static MySqlConnection Invoke(DBUtils database, bool existingDatabase) => database.GetMySqlConnection(existingDatabase); internal static MySqlConnection Call(DBUtils database, bool existingDatabase) => database.GetMySqlConnection(existingDatabase); }
    internal static class SingletonHolder041 { internal static void Invoke() => Utils.ShowPelvoNoError(); }
    /// <summary>
    /// The out parameter is wrapped as ref, so ds is replaced and its earlier value is never read.
    /// </summary>
    internal static class InstanceHolder008 { internal static int Call(DBUtils database, string sql, ref DataSet ds) => database.GetQueryResults(sql, out ds); }
    internal static class SingletonHolder0414 { internal static bool Call(DBUtils database, string sql) => database.ExecuteSql(sql); }
    internal static class Holder1023 { internal static void Invoke(DBUtils database, string serNum, bool viewingArchive) => database.UpdateDBFileSizes(serNum, viewingArchive); }
    internal static class Holder0703 { internal static bool Call(DBUtils database) => database.TestDBConn(); }
    internal static class SharedInstanceHolder82 { internal static bool Call(DBUtils database, string name, ref bool createdTables, DBUtils.CreateDBSchemaMode mode, bool force) => database.CreateDBSchema(name, out createdTables, mode, force); }
    /// <summary>
    /// adminNotFound is set to the inverse of CreateRootUserIfNeeded and the method returns its
    /// inverse again: a true from that call gives adminNotFound false and a result of true.
    /// </summary>
    internal static class AdminUserChecker { internal static bool Call(DBUtils database, string name, ref bool adminNotFound, bool create) { adminNotFound = !database.CreateRootUserIfNeeded(); return !adminNotFound; } }
    internal static class SentinelHolder019 { internal static bool Call(DBUtils database) => database.AddMissingColumns(); }
    /// <summary>
    /// The access level comes back through the out parameter and overwrites the caller's variable.
    /// </summary>
    internal static class SharedInstanceHolder33 { internal static bool Call(DBUtils database, string login, string password, ref int accessLevel) => database.CheckLogin(login, password, out accessLevel); }
    /// <summary>
    /// ReadAllText detects the encoding from a byte-order mark and throws FileNotFoundException for
    /// a missing file.
    /// </summary>
    internal static class ValidationHolder { internal static string Invoke(string path) => File.ReadAllText(path); }
    /// <summary>
    /// The result is true when any network interface is up; it says nothing about whether a given
    /// server is reachable.
    /// </summary>
    internal static class SingletonHolder1272 { internal static bool Invoke() => NetworkInterface.GetIsNetworkAvailable(); }
    internal static class Holder095 { internal static void Invoke(int milliseconds) => Thread.Sleep(milliseconds); }
    internal static class SignalHolder { internal static bool Call(EventWaitHandle signal) => signal.Set(); }
    internal static class Holder0633 { internal static bool Call(EventWaitHandle signal) => signal.Reset(); }
    /// <summary>
    /// WaitOne without a timeout blocks until another thread calls Set through SignalHolder;
    /// Holder0633's Reset makes later waits block again.
    /// </summary>
    internal static class WaitHolder { internal static bool Call(EventWaitHandle signal) => signal.WaitOne(); }
    internal static class BackgroundWorkerAsCast { internal static BackgroundWorker AsBackgroundWorker(object value) => value as BackgroundWorker; }
    /// <summary>
    /// RunWorkerAsync throws InvalidOperationException while IsBusy is true, so test first.
    /// </summary>
    internal static class SingletonHolder108 { internal static bool Call(BackgroundWorker worker) => worker.IsBusy; }
    internal static class SingletonHolder0394 { internal static void Call(BackgroundWorker worker) => worker.RunWorkerAsync(); }
    /// <summary>
    /// CancelAsync only sets CancellationPending; the DoWork code must read it and set e.Cancel
    /// through CancelSetter so the completion reports Cancelled.
    /// </summary>
    internal static class SentinelHolder149 { internal static void Call(BackgroundWorker worker) => worker.CancelAsync(); }
    internal static class InstanceHolder029 { internal static bool Call(BackgroundWorker worker) => worker.CancellationPending; }
    internal static class CancelSetter { internal static void Call(DoWorkEventArgs e, bool cancel) => e.Cancel = cancel; }
    internal static class SingletonHolder0214 { internal static ConnectionState Call(MySqlConnection connection) => connection.State; }
    internal static class SingletonHolder0124 { internal static DataSet Invoke() => new DataSet(); }
    internal static class DataAdapterFactory { internal static MySqlDataAdapter Invoke(string sql, MySqlConnection connection) => new MySqlDataAdapter(sql, connection); }
    /// <summary>
    /// Fill opens and closes the connection itself when it is closed, and returns the number of
    /// rows added.
    /// </summary>
    internal static class SentinelHolder107 { internal static int Call(MySqlDataAdapter adapter, DataSet dataSet) => adapter.Fill(dataSet); }
    internal static class SingletonHolder1255 { internal static DataTableCollection Call(DataSet dataSet) => dataSet.Tables; }
    internal static class SingletonHolder1463 { internal static int Call(DataTableCollection tables) => tables.Count; internal static int Call(DataRowCollection rows) => rows.Count; }
    internal static class Holder084 { internal static DataTable Call(DataTableCollection tables, int index) => tables[index]; }
    internal static class SingletonHolder1153 { internal static DataRowCollection Call(DataTable table) => table.Rows; }
    internal static class SingletonHolder1133 { internal static DataRow Call(DataRowCollection rows, int index) => rows[index]; }
    /// <summary>
    /// A database NULL comes back as DBNull.Value, not null, and SingletonHolder0762's
    /// Convert.ToInt32 throws InvalidCastException on it.
    /// </summary>
    internal static class SingletonHolder0323 { internal static object Call(DataRow row, int column) => row[column]; }
    internal static class SingletonHolder0762 { internal static int Invoke(object value) => Convert.ToInt32(value); }
    /// <summary>
    /// Check Error first: reading Result when Error is set throws TargetInvocationException, and
    /// reading it after a cancellation throws InvalidOperationException.
    /// </summary>
    internal static class ErrorHolder { internal static Exception Call(RunWorkerCompletedEventArgs e) => e.Error; }
    internal static class InstanceHolder076 { internal static object Call(RunWorkerCompletedEventArgs e) => e.Result; }
    internal static class ExceptionCast { internal static Exception ToException(object value) => (Exception)value; }
    internal static class SingletonHolder135 { internal static bool Call(RunWorkerCompletedEventArgs e) => e.Cancelled; }
    internal static class Holder122 { internal static void Call(DoWorkEventArgs e, object result) => e.Result = result; }

    // The EF connection string (MF.38).
    internal static class SingletonHolder1433 { internal static ConnectionStringSettingsCollection Invoke() => ConfigurationManager.ConnectionStrings; }
    /// <summary>
    /// A name not present in the configuration gives null, which ConnectionStringReader then
    /// dereferences.
    /// </summary>
    internal static class SingletonHolder066 { internal static ConnectionStringSettings Call(ConnectionStringSettingsCollection settings, string name) => settings[name]; }
    internal static class ConnectionStringReader { internal static string Call(ConnectionStringSettings settings) => settings.ConnectionString; }
    /// <summary>
    /// The builder parses an Entity Framework string with metadata, provider and provider
    /// connection string parts; SingletonHolder0974 reads the provider's invariant name from it.
    /// </summary>
    internal static class EntityBuilderFactory { internal static EntityConnectionStringBuilder Invoke(string connectionString) => new EntityConnectionStringBuilder(connectionString); }
    internal static class SingletonHolder0974 { internal static string Call(EntityConnectionStringBuilder builder) => builder.Provider; }
    /// <summary>
    /// GetFactory resolves that invariant name to the registered provider factory, throwing
    /// ArgumentException when none is registered.
    /// </summary>
    internal static class ProviderFactoryResolver { internal static DbProviderFactory Invoke(string provider) => DbProviderFactories.GetFactory(provider); }
    internal static class SentinelHolder148 { internal static DbConnectionStringBuilder Call(DbProviderFactory factory) => factory.CreateConnectionStringBuilder(); }
    internal static class Holder0372 { internal static string Call(EntityConnectionStringBuilder builder) => builder.ProviderConnectionString; }
    /// <summary>
    /// The inner connection string must be loaded here before keys are set through
    /// SentinelHolder057, or the load replaces them; Holder0773 then writes the result back.
    /// </summary>
    internal static class InstanceHolder151 { internal static void Call(DbConnectionStringBuilder builder, string connectionString) => builder.ConnectionString = connectionString; }
    internal static class SentinelHolder057 { internal static void Call(DbConnectionStringBuilder builder, string key, string value) => builder[key] = value; }
    internal static class Holder0773 { internal static void Call(EntityConnectionStringBuilder builder, string providerConnectionString) => builder.ProviderConnectionString = providerConnectionString; }

    // The EHR agent's diagnostics (MF.48).
    internal static class ReportFactory { internal static ObmelorDevToolsForm Invoke() => new ObmelorDevToolsForm(); }
    internal static class Holder142 { internal static DateTime Invoke() => DateTime.Now; }
    /// <summary>
    /// The token counts as expired at the exact instant of expiration, not only after it.
    /// </summary>
    internal static class TokenValidator { internal static bool Invoke(DateTime now, DateTime expiration) => now >= expiration; }
    internal static class Holder019 { internal static string Call(CustomCryptoLicense license) => license.email; }
    internal static class SentinelHolder096 { internal static string Call(CustomCryptoLicense license) => license.user_key; }
    /// <summary>
    /// The connection is created asynchronously and the task is returned unawaited; the
    /// cancellation token is passed along.
    /// </summary>
    internal static class Holder099 { internal static Task<ObmelorMDPAgentConnection> Invoke(string version, string key, string secret, string token, string practiceId, string departmentId, string baseUrl, bool overrideIds, CancellationToken cancel) => ObmelorMDPAgentConnection.CreateConnectionAsync(version, key, secret, token, practiceId, departmentId, baseUrl, overrideIds, cancel); }
    internal static class SingletonHolder0933 { internal static Task<ObmelorMDPAgentRet> Invoke(ObmelorMDPAgentConnection api, CancellationToken cancel) => ObmelorTools.GetObmelorMDPPracticeInfo(api, cancel); }
    internal static class SingletonHolder1362 { internal static Task<ObmelorMDPAgentRet> Invoke(ObmelorMDPAgentConnection api, CancellationToken cancel) => ObmelorTools.GetObmelorMDPDepartmentInfo(api, cancel); }
    internal static class Holder0402 { internal static Task<ObmelorMDPAgentRet> Invoke(ObmelorMDPAgentConnection api, CancellationToken cancel) => ObmelorTools.GetObmelorMDPProviders(api, cancel); }
    internal static class Holder153 { internal static Task<ObmelorMDPAgentRet> Invoke(ObmelorMDPAgentConnection api, CancellationToken cancel) => ObmelorTools.GetObmelorMDPOrders(api, cancel); }
    internal static class OrderTaskFactory { internal static Task<ObmelorMDPAgentRet> Invoke(ObmelorMDPAgentConnection api, CancellationToken cancel) => ObmelorTools.GetObmelorMDPAppointments(api, cancel); }
    /// <summary>
    /// The callee may change level and message through ref, so the caller logs the values it gets
    /// back, such as through Holder0053.
    /// </summary>
    internal static class TokenRefresher { internal static bool Call(MomentumTools tools, ObmelorMDPAgentConnection api, ref LogLevel level, ref string message) => tools.ProcessServerReturn(api, ref level, ref message); }
    internal static class Holder0053 { internal static void Invoke(LogLevel level, string message) => MainForm.VLog(level, message); }
    /// <summary>
    /// JObject.Parse throws JsonReaderException for malformed JSON or a top-level array.
    /// </summary>
    internal static class Holder0533 { internal static JObject Invoke(string json) => JObject.Parse(json); }
    /// <summary>
    /// ContainsKey is case-sensitive, so "Name" and "name" are different properties.
    /// </summary>
    internal static class SentinelHolder136 { internal static bool Call(JObject json, string name) => json.ContainsKey(name); }
    /// <summary>
    /// The indexer returns null when the property is absent, so check with SentinelHolder136 first.
    /// </summary>
    internal static class JsonPropertyReader { internal static JToken Call(JObject json, string name) => json[name]; }
    /// <summary>
    /// TimeSpan.Parse reads "01:30:00" as ninety minutes, and a bare "2" as two days.
    /// </summary>
    internal static class Holder1333 { internal static TimeSpan Invoke(string value) => TimeSpan.Parse(value); }
    internal static class SentinelHolder116 { internal static bool Call(ObmelorDevToolsForm form) => form.InitForm(); }
    internal static class SingletonHolder0163 { internal static bool Call(string text, string part) => text.Contains(part); }
    internal static class Holder1212 { internal static string Invoke() => CryptoLicenseTools.GetSoftwareRev(); }
    internal static class SingletonHolder0452 { internal static string Invoke() => CryptoLicenseTools.GetLicenseStatus(); }
    /// <summary>
    /// The entry is written to the named log on the local machine; writing registers the source
    /// when it does not exist yet, which needs administrative rights.
    /// </summary>
    internal static class EventLogWriter { internal static void Invoke(string source, string log, string message, bool enabled) => new EventLog(log, ".", source).WriteEntry(message + enabled); }
}
