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
    internal static class StringLength { internal static int Call(string value) => value.Length; internal static int Invoke(string value) => value.Length; }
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
    internal static class SingletonHolder1432 { internal static string Call(StringBuilder builder) => builder.ToString(); internal static string Invoke(string path) => Path.GetDirectoryName(path); internal static string Invoke(object value) => value.ToString(); }
    internal static class Holder0332 { internal static string Invoke(string format, int value) => string.Format(format, value); internal static string Call(string format, string value) => string.Format(format, value); }
    internal static class SingletonHolder0522 { internal static int Invoke(string a, string b, bool ignoreCase) => string.Compare(a, b, ignoreCase); }

    // Files, folders and settings.
    internal static class PathCombiner { internal static string Invoke(string a, string b) => Path.Combine(a, b); internal static string Call(string a, string b) => string.Concat(a, b); }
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

    // Assembly information of the About box.
    internal static class AssemblyProvider { internal static Assembly Call() => Assembly.GetExecutingAssembly(); }
    internal static class Holder0953 { internal static object[] Invoke(Assembly assembly, Type type, bool inherit) => assembly.GetCustomAttributes(type, inherit); }
    internal static class InstanceHolder16 { internal static Type Call(RuntimeTypeHandle handle) => Type.GetTypeFromHandle(handle); }
    internal static class ArrayLength { internal static int Get(object[] values) => values.Length; }
    internal static class AssemblyTitleAttributeTypeHandle { internal static RuntimeTypeHandle GetHandleOfAssemblyTitleAttribute() => typeof(AssemblyTitleAttribute).TypeHandle; }
    internal static class AssemblyDescriptionAttributeTypeHandle { internal static RuntimeTypeHandle GetHandleOfAssemblyDescriptionAttribute() => typeof(AssemblyDescriptionAttribute).TypeHandle; }
    internal static class AssemblyProductAttributeTypeHandle { internal static RuntimeTypeHandle GetHandleOfAssemblyProductAttribute() => typeof(AssemblyProductAttribute).TypeHandle; }
    internal static class AssemblyCopyrightAttributeTypeHandle { internal static RuntimeTypeHandle GetHandleOfAssemblyCopyrightAttribute() => typeof(AssemblyCopyrightAttribute).TypeHandle; }
    internal static class AssemblyCompanyAttributeTypeHandle { internal static RuntimeTypeHandle GetHandleOfAssemblyCompanyAttribute() => typeof(AssemblyCompanyAttribute).TypeHandle; }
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
    internal static class Holder0043 { internal static bool Call(string a, string b) => a != b; }
    internal static class SingletonHolder0432 { internal static string Invoke(Assembly assembly) => assembly.CodeBase; }
    internal static class SingletonHolder094 { internal static string Invoke(Assembly assembly) => assembly.CodeBase; }
    internal static class SingletonHolder1055 { internal static string Call(string path) => Path.GetFileNameWithoutExtension(path); }
    internal static class Holder0872 { internal static string Invoke(string codeBase) => Uri.UnescapeDataString(new UriBuilder(codeBase).Path); }
    internal static class AssemblyInfoAccessor { internal static AssemblyName Invoke(Assembly assembly) => assembly.GetName(); }
    internal static class SharedInstanceHolder154 { internal static Version Call(AssemblyName name) => name.Version; }
    internal static class Holder146 { internal static string Invoke(Version version) => version.ToString(); }
    internal static class StringArrayFactory { internal static string[] CreateStringArray(int length) => new string[length]; }
    internal static class InstanceHolder036 { internal static string Call() => Environment.NewLine; }
    internal static class SingletonHolder1072 { internal static string Call(string[] parts) => string.Concat(parts); }
    internal static class SingletonHolder0242 { internal static Process Call(string target) => Process.Start(target); }

    // Controls and forms (the About box's designer code).
    internal static class Holder0382 { internal static void Invoke(Control control, string text) => control.Text = text; }
    internal static class ControlTextAccessor { internal static LinkLabel.LinkCollection Invoke(LinkLabel label) => label.Links; }
    internal static class Holder1252 { internal static LinkLabel.Link Call(int start, int length, string linkData) => new LinkLabel.Link(start, length, linkData); }
    internal static class SingletonHolder1115 { internal static int Invoke(LinkLabel.LinkCollection links, LinkLabel.Link link) => links.Add(link); }
    internal static class LinkAccessor { internal static LinkLabel.Link Invoke(LinkLabelLinkClickedEventArgs e) => e.Link; }
    internal static class Holder1463 { internal static object Invoke(LinkLabel.Link link) => link.LinkData; }
    internal static class SingletonHolder28 { internal static Keys Invoke(KeyEventArgs e) => e.KeyCode; }
    internal static class SingletonHolder0013 { internal static void Call(Form form, DialogResult result) => form.DialogResult = result; }
    internal static class Holder102 { internal static void Invoke(IContainer container) => container.Dispose(); internal static void Apply(IDisposable value) => value.Dispose(); }
    internal static class TableLayoutPanelFactory { internal static TableLayoutPanel Call() => new TableLayoutPanel(); }
    internal static class PictureBoxFactory { internal static PictureBox Call() => new PictureBox(); }
    internal static class DefaultHolder126 { internal static Label Call() => new Label(); }
    internal static class TextBoxFactory { internal static TextBox Call() => new TextBox(); }
    internal static class SingletonHolder0532 { internal static Button Call() => new Button(); }
    internal static class LinkLabelFactory { internal static LinkLabel Call() => new LinkLabel(); }
    internal static class SingletonHolder1464 { internal static void Invoke(Control control) => control.SuspendLayout(); internal static void Call(Control control) => control.SuspendLayout(); }
    internal static class SingletonHolder90 { internal static void Invoke(ISupportInitialize value) => value.BeginInit(); }
    internal static class SingletonHolder148 { internal static void Invoke(ISupportInitialize value) => value.EndInit(); }
    internal static class KeyPreviewSetter { internal static void Invoke(Control control, bool performLayout) => control.ResumeLayout(performLayout); internal static void Call(Control control, bool performLayout) => control.ResumeLayout(performLayout); }
    internal static class Holder054 { internal static void Invoke(Control control) => control.PerformLayout(); }
    internal static class ColumnCountSetter { internal static void Invoke(TableLayoutPanel panel, int count) => panel.ColumnCount = count; }
    internal static class SentinelHolder046 { internal static void Invoke(TableLayoutPanel panel, int count) => panel.RowCount = count; }
    internal static class ColumnStylesAccessor { internal static TableLayoutColumnStyleCollection Invoke(TableLayoutPanel panel) => panel.ColumnStyles; }
    internal static class Holder036 { internal static TableLayoutRowStyleCollection Invoke(TableLayoutPanel panel) => panel.RowStyles; }
    internal static class SingletonHolder0594 { internal static ColumnStyle Call(SizeType type, float size) => new ColumnStyle(type, size); }
    internal static class SharedInstanceHolder150 { internal static RowStyle Call(SizeType type, float size) => new RowStyle(type, size); }
    internal static class SingletonHolder16 { internal static int Invoke(TableLayoutColumnStyleCollection styles, ColumnStyle style) => styles.Add(style); }
    internal static class Holder0602 { internal static int Invoke(TableLayoutRowStyleCollection styles, RowStyle style) => styles.Add(style); }
    internal static class SingletonHolder031 { internal static TableLayoutControlCollection Invoke(TableLayoutPanel panel) => panel.Controls; }
    internal static class Holder1392 { internal static void Invoke(TableLayoutControlCollection controls, Control control, int column, int row) => controls.Add(control, column, row); }
    internal static class SingletonHolder040 { internal static void Invoke(TableLayoutPanel panel, Control control, int span) => panel.SetRowSpan(control, span); }
    internal static class SharedInstanceHolder18 { internal static void Invoke(Control control, DockStyle dock) => control.Dock = dock; }
    internal static class LocationSetter { internal static void Invoke(Control control, Point location) => control.Location = location; }
    internal static class SingletonHolder68 { internal static void Invoke(Control control, string name) => control.Name = name; internal static void Call(Control control, string name) => control.Name = name; }
    internal static class SingletonHolder72 { internal static void Invoke(Control control, Size size) => control.Size = size; }
    internal static class SingletonHolder0972 { internal static void Invoke(Control control, int index) => control.TabIndex = index; }
    internal static class SharedInstanceHolder96 { internal static void Invoke(Control control, int index) => control.TabIndex = index; }
    internal static class SingletonHolder0982 { internal static void Invoke(Control control, bool tabStop) => control.TabStop = tabStop; }
    internal static class TabStopSetter { internal static void Invoke(Control control, bool tabStop) => control.TabStop = tabStop; }
    internal static class LinkTabStopSetter { internal static void Invoke(Control control, bool tabStop) => control.TabStop = tabStop; }
    internal static class Holder096 { internal static void Invoke(Control control, Padding margin) => control.Margin = margin; }
    internal static class Holder0942 { internal static void Invoke(Control control, Size size) => control.MaximumSize = size; }
    internal static class Holder068 { internal static void Invoke(Label label, ContentAlignment alignment) => label.TextAlign = alignment; }
    internal static class SingletonHolder1013 { internal static void Invoke(PictureBox box, Image image) => box.Image = image; }
    internal static class SingletonHolder48 { internal static Image Call() => MomentumViewer.Properties.Resources.m_logo; }
    internal static class Holder1383 { internal static void Invoke(PictureBox box, PictureBoxSizeMode mode) => box.SizeMode = mode; }
    internal static class Holder1043 { internal static void Invoke(TextBox box, bool multiline) => box.Multiline = multiline; }
    internal static class ControlTabSetter { internal static void Invoke(TextBox box, bool readOnly) => box.ReadOnly = readOnly; }
    internal static class ScrollBarsSetter { internal static void Invoke(TextBox box, ScrollBars scrollBars) => box.ScrollBars = scrollBars; }
    internal static class Holder0133 { internal static void Invoke(Control control, AnchorStyles anchor) => control.Anchor = anchor; }
    internal static class Holder043 { internal static void Invoke(Button button, DialogResult result) => button.DialogResult = result; }
    internal static class SingletonHolder0392 { internal static void Invoke(LinkLabel label, LinkLabelLinkClickedEventHandler handler) => label.LinkClicked += handler; }
    internal static class AutoScaleSetter { internal static void Call(Form form, IButtonControl button) => form.AcceptButton = button; }
    internal static class SingletonHolder0113 { internal static void Call(ContainerControl control, SizeF dimensions) => control.AutoScaleDimensions = dimensions; }
    internal static class AutoScaleModeSetter { internal static void Call(ContainerControl control, AutoScaleMode mode) => control.AutoScaleMode = mode; }
    internal static class Holder0792 { internal static void Call(Form form, Size size) => form.ClientSize = size; }
    internal static class SingletonHolder0174 { internal static Control.ControlCollection Call(Control control) => control.Controls; }
    internal static class SharedInstanceHolder06 { internal static void Invoke(Control.ControlCollection controls, Control control) => controls.Add(control); }
    internal static class BorderStyleSetter { internal static void Call(Form form, FormBorderStyle style) => form.FormBorderStyle = style; }
    internal static class SingletonHolder1185 { internal static void Call(Form form, bool keyPreview) => form.KeyPreview = keyPreview; }
    internal static class SharedInstanceHolder36 { internal static void Call(Form form, bool maximizeBox) => form.MaximizeBox = maximizeBox; }
    internal static class SingletonHolder0573 { internal static void Call(Form form, bool minimizeBox) => form.MinimizeBox = minimizeBox; }
    internal static class SharedInstanceHolder20 { internal static void Call(Control control, Padding padding) => control.Padding = padding; }
    internal static class Holder056 { internal static void Call(Form form, bool showIcon) => form.ShowIcon = showIcon; }
    internal static class SingletonHolder0263 { internal static void Call(Form form, bool showInTaskbar) => form.ShowInTaskbar = showInTaskbar; }
    internal static class SingletonHolder1333 { internal static void Call(Form form, FormStartPosition position) => form.StartPosition = position; internal static void Apply(Form form, FormStartPosition position) => form.StartPosition = position; }
    internal static class SingletonHolder0843 { internal static void Call(Form form, EventHandler handler) => form.Load += handler; }
    internal static class SingletonHolder0892 { internal static void Call(Control control, KeyEventHandler handler) => control.KeyDown += handler; }
}
