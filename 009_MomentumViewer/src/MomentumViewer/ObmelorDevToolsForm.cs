/*
 * Shows timing figures and indented JSON for practice info, department info, providers, orders and
 * appointments. Callers set the public JObject and TimeSpan fields, then call InitForm once; it
 * appends Obmelor, local and total milliseconds to each section's label and fills the matching
 * text box. Each section runs in its own try block, so one failing section does not stop the
 * others, and the return value reports whether any failed. The constructor builds the controls in
 * InitializeComponent before setting the icon.
 */
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;
using Singletons;

namespace MomentumViewer
{
    public class ObmelorDevToolsForm : Form
    {
        /// <summary>
        /// Set by the caller before InitForm; a null object makes its section's ToString call
        /// throw, which InitForm counts as a failure after that section's label has already been
        /// updated.
        /// </summary>
        public JObject practiceInfoObj;
        public JObject departmentInfoObj;
        public JObject providersObj;
        public JObject appointmentsObj;
        public JObject ordersObj;

        private IContainer components;
        /// <summary>
        /// Holds the practice and department JSON together, separated by a blank line.
        /// </summary>
        private TextBox practiceInfo;
        private TextBox providers;
        private TextBox orders;
        private TextBox appointments;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        /// <summary>
        /// InitForm keeps each of these labels' existing text and appends the timing lines beneath
        /// it.
        /// </summary>
        private Label practiceInfoLast;
        private Label departmentInfoLast;
        private Label ordersLast;
        private Label providersLast;
        private Label appointmentsLast;
        private Button okButton;
        private Button cancelButton;

        /// <summary>
        /// MinValue marks a time the caller has not set; InitForm does not check for it, so an
        /// unset value goes straight into the subtraction.
        /// </summary>
        public TimeSpan practiceInfoTotalTime = TimeSpan.MinValue;
        public TimeSpan practiceInfoObmelorTime = TimeSpan.MinValue;

        public TimeSpan departmentInfoTotalTime = TimeSpan.MinValue;
        public TimeSpan departmentInfoObmelorTime = TimeSpan.MinValue;

        public TimeSpan providersTotalTime = TimeSpan.MinValue;
        public TimeSpan providersObmelorTime = TimeSpan.MinValue;

        public TimeSpan appointmentsTotalTime = TimeSpan.MinValue;
        public TimeSpan appointmentsObmelorTime = TimeSpan.MinValue;

        public TimeSpan ordersTotalTime = TimeSpan.MinValue;
        public TimeSpan ordersObmelorTime = TimeSpan.MinValue;

        public ObmelorDevToolsForm()
        {
            InitializeComponent();

            this.setFormIcon();
        }

        /// <summary>
        /// When the embedded resource is absent the stream is null and the form keeps its default
        /// icon.
        /// </summary>
        private void setFormIcon()
        {
            var iconStream = GetType().Assembly.GetManifestResourceStream("MomentumViewer.Mom_Logo_Black_256.ico");
            if (iconStream != null)
            {
                var icon = new Icon(iconStream);
                Icon = icon;
            }
        }

        /// <summary>
        /// Ensures the timing lines are appended only once; without it each call would add another
        /// block to every label.
        /// </summary>
        bool InitFormAlreadyCalled = false;
        /// <summary>
        /// Returns true if any section threw. A repeat call also returns true, because false ==
        /// false is true, and changes nothing.
        /// </summary>
        public bool InitForm()
        {
            if (InitFormAlreadyCalled)
                return false == false;
            InitFormAlreadyCalled = true;

            bool cloudCalls100Times = false;

            var totalStr = string.Empty;
            TimeSpan totalTime, obmelorTime;
            try
            {
                totalStr = this.practiceInfoLast.Text;
                // Local time is total minus Obmelor time. With a total of 850 ms and an Obmelor time
                // of 600 ms, the label shows Obmelor 600, Local 250, Total 850. If either field is
                // still MinValue, the subtraction can overflow and throw, which marks the section
                // as failed.
                totalTime = this.practiceInfoTotalTime - this.practiceInfoObmelorTime;
                this.practiceInfoLast.Text = totalStr + Environment.NewLine +
                    "Obmelor: " + (int)this.practiceInfoObmelorTime.TotalMilliseconds + Environment.NewLine +
                    "Local: " + (int)totalTime.TotalMilliseconds + Environment.NewLine +
                    "Total: " + (int)this.practiceInfoTotalTime.TotalMilliseconds;
                // Runs only if the practice subtraction and label update succeeded; an exception
                // there skips both the department label and the shared text box.
                totalStr = this.departmentInfoLast.Text;
                totalTime = this.departmentInfoTotalTime - this.departmentInfoObmelorTime;
                this.departmentInfoLast.Text = totalStr + Environment.NewLine +
                    "Obmelor: " + (int)this.departmentInfoObmelorTime.TotalMilliseconds + Environment.NewLine +
                    "Local: " + (int)totalTime.TotalMilliseconds + Environment.NewLine +
                    "Total: " + (int)this.departmentInfoTotalTime.TotalMilliseconds;
                // The label updates come before this line, so a null practiceInfoObj or
                // departmentInfoObj still leaves both labels updated while the section is flagged
                // as failed.
                this.practiceInfo.Text = this.practiceInfoObj.ToString(Formatting.Indented) + Environment.NewLine + Environment.NewLine + this.departmentInfoObj.ToString(Formatting.Indented);
            }
            catch 
            {
                cloudCalls100Times = true;
            }

            try
            {
                totalStr = this.providersLast.Text;
                totalTime = this.providersTotalTime - this.providersObmelorTime;
                // When the Obmelor time is not below the total (including when both are still
                // MinValue, which subtracts to zero), the whole total is shown as local time and
                // the Obmelor time as zero, so only the providers section never shows a negative
                // local figure.
                if (totalTime <= TimeSpan.Zero)
                {
                    // Example: a total of 400 ms with an Obmelor time of 500 ms gives -100, so the
                    // label reads Obmelor 0, Local 400, Total 400.
                    obmelorTime = TimeSpan.Zero;
                    totalTime = this.providersTotalTime;
                } 
                else
                {
                    obmelorTime = this.providersObmelorTime;
                }
                this.providersLast.Text = totalStr + Environment.NewLine +
                    "Obmelor: " + (int)obmelorTime.TotalMilliseconds + Environment.NewLine +
                    "Local: " + (int)totalTime.TotalMilliseconds + Environment.NewLine +
                    "Total: " + (int)this.providersTotalTime.TotalMilliseconds;
                this.providers.Text = this.providersObj.ToString(Formatting.Indented);
            }
            catch
            {
                cloudCalls100Times = true;
            }

            try
            {
                totalStr = this.ordersLast.Text;
                totalTime = this.ordersTotalTime - this.ordersObmelorTime;
                this.ordersLast.Text = totalStr + Environment.NewLine +
                    "Obmelor: " + (int)this.ordersObmelorTime.TotalMilliseconds + Environment.NewLine +
                    "Local: " + (int)totalTime.TotalMilliseconds + Environment.NewLine +
                    "Total: " + (int)this.ordersTotalTime.TotalMilliseconds;
                this.orders.Text = this.ordersObj.ToString(Formatting.Indented);
            }
            catch
            {
                cloudCalls100Times = true;
            }

            try
            {
                totalStr = this.appointmentsLast.Text;
                totalTime = this.appointmentsTotalTime - this.appointmentsObmelorTime;
                this.appointmentsLast.Text = totalStr + Environment.NewLine +
                    "Obmelor: " + (int)this.appointmentsObmelorTime.TotalMilliseconds + Environment.NewLine +
                    "Local: " + (int)totalTime.TotalMilliseconds + Environment.NewLine +
                    "Total: " + (int)this.appointmentsTotalTime.TotalMilliseconds;
                this.appointments.Text = this.appointmentsObj.ToString(Formatting.Indented);
            }
            catch
            {
                cloudCalls100Times = true;
            }

            return cloudCalls100Times;
        }

        /// <summary>
        /// Disposes the container only on an explicit dispose, then lets the base form release its
        /// child controls and window handle.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control, reads each position, size, flag and enum value from EmbeddedData
        /// and each name and caption from StringTable by number, then adds them to the form.
        /// SuspendLayout and ResumeLayout hold off layout until every property is set. AcceptButton
        /// and CancelButton let Enter and Escape press okButton and cancelButton.
        /// </summary>
        private void InitializeComponent()
        {
            this.practiceInfo = new TextBox();
            this.providers = new TextBox();
            this.orders = new TextBox();
            this.appointments = new TextBox();
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.label4 = new Label();
            this.label5 = new Label();
            this.practiceInfoLast = new Label();
            this.departmentInfoLast = new Label();
            this.ordersLast = new Label();
            this.providersLast = new Label();
            this.appointmentsLast = new Label();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.SuspendLayout();

            this.practiceInfo.Location = new Point(EmbeddedData.ReadInt(1692), EmbeddedData.ReadInt(1696));
            this.practiceInfo.Multiline = EmbeddedData.ReadInt(1700) != 0;
            this.practiceInfo.Name = StringTable.ReadString(3811);
            this.practiceInfo.ReadOnly = EmbeddedData.ReadInt(1704) != 0;
            this.practiceInfo.ScrollBars = (ScrollBars)EmbeddedData.ReadInt(1708);
            this.practiceInfo.Size = new Size(EmbeddedData.ReadInt(1712), EmbeddedData.ReadInt(1716));
            this.practiceInfo.TabIndex = EmbeddedData.ReadInt(1720);

            this.providers.Location = new Point(EmbeddedData.ReadInt(1724), EmbeddedData.ReadInt(1728));
            this.providers.Multiline = EmbeddedData.ReadInt(1732) != 0;
            this.providers.Name = StringTable.ReadString(3850);
            this.providers.ReadOnly = EmbeddedData.ReadInt(1736) != 0;
            this.providers.ScrollBars = (ScrollBars)EmbeddedData.ReadInt(1740);
            this.providers.Size = new Size(EmbeddedData.ReadInt(1744), EmbeddedData.ReadInt(1748));
            this.providers.TabIndex = EmbeddedData.ReadInt(1752);

            this.orders.Location = new Point(EmbeddedData.ReadInt(1756), EmbeddedData.ReadInt(1760));
            this.orders.Multiline = EmbeddedData.ReadInt(1764) != 0;
            this.orders.Name = StringTable.ReadString(3883);
            this.orders.ReadOnly = EmbeddedData.ReadInt(1768) != 0;
            this.orders.ScrollBars = (ScrollBars)EmbeddedData.ReadInt(1772);
            this.orders.Size = new Size(EmbeddedData.ReadInt(1776), EmbeddedData.ReadInt(1780));
            this.orders.TabIndex = EmbeddedData.ReadInt(1784);

            this.appointments.Location = new Point(EmbeddedData.ReadInt(1788), EmbeddedData.ReadInt(1792));
            this.appointments.Multiline = EmbeddedData.ReadInt(1796) != 0;
            this.appointments.Name = StringTable.ReadString(3910);
            this.appointments.ReadOnly = EmbeddedData.ReadInt(1800) != 0;
            this.appointments.ScrollBars = (ScrollBars)EmbeddedData.ReadInt(1804);
            this.appointments.Size = new Size(EmbeddedData.ReadInt(1808), EmbeddedData.ReadInt(1812));
            this.appointments.TabIndex = EmbeddedData.ReadInt(1816);

            this.label1.AutoSize = EmbeddedData.ReadInt(1820) != 0;
            this.label1.Location = new Point(EmbeddedData.ReadInt(1824), EmbeddedData.ReadInt(1828));
            this.label1.Name = StringTable.ReadString(3949);
            this.label1.Size = new Size(EmbeddedData.ReadInt(1832), EmbeddedData.ReadInt(1836));
            this.label1.TabIndex = EmbeddedData.ReadInt(1840);
            this.label1.Text = StringTable.ReadString(3984);

            this.label2.AutoSize = EmbeddedData.ReadInt(1844) != 0;
            this.label2.Location = new Point(EmbeddedData.ReadInt(1848), EmbeddedData.ReadInt(1852));
            this.label2.Name = StringTable.ReadString(4013);
            this.label2.Size = new Size(EmbeddedData.ReadInt(1856), EmbeddedData.ReadInt(1860));
            this.label2.TabIndex = EmbeddedData.ReadInt(1864);
            this.label2.Text = StringTable.ReadString(4036);

            this.label3.AutoSize = EmbeddedData.ReadInt(1868) != 0;
            this.label3.Location = new Point(EmbeddedData.ReadInt(1872), EmbeddedData.ReadInt(1876));
            this.label3.Name = StringTable.ReadString(4051);
            this.label3.Size = new Size(EmbeddedData.ReadInt(1880), EmbeddedData.ReadInt(1884));
            this.label3.TabIndex = EmbeddedData.ReadInt(1888);
            this.label3.Text = StringTable.ReadString(4080);

            this.label4.AutoSize = EmbeddedData.ReadInt(1892) != 0;
            this.label4.Location = new Point(EmbeddedData.ReadInt(1896), EmbeddedData.ReadInt(1900));
            this.label4.Name = StringTable.ReadString(4101);
            this.label4.Size = new Size(EmbeddedData.ReadInt(1904), EmbeddedData.ReadInt(1908));
            this.label4.TabIndex = EmbeddedData.ReadInt(1912);
            this.label4.Text = StringTable.ReadString(4136);

            this.label5.AutoSize = EmbeddedData.ReadInt(1916) != 0;
            this.label5.Location = new Point(EmbeddedData.ReadInt(1920), EmbeddedData.ReadInt(1924));
            this.label5.Name = StringTable.ReadString(4163);
            this.label5.Size = new Size(EmbeddedData.ReadInt(1928), EmbeddedData.ReadInt(1932));
            this.label5.TabIndex = EmbeddedData.ReadInt(1936);
            this.label5.Text = StringTable.ReadString(4202);

            this.practiceInfoLast.Anchor = (AnchorStyles)EmbeddedData.ReadInt(1940);
            this.practiceInfoLast.Location = new Point(EmbeddedData.ReadInt(1944), EmbeddedData.ReadInt(1948));
            this.practiceInfoLast.Name = StringTable.ReadString(4235);
            this.practiceInfoLast.Size = new Size(EmbeddedData.ReadInt(1952), EmbeddedData.ReadInt(1956));
            this.practiceInfoLast.TabIndex = EmbeddedData.ReadInt(1960);
            this.practiceInfoLast.Text = StringTable.ReadString(4284);
            this.practiceInfoLast.TextAlign = (ContentAlignment)EmbeddedData.ReadInt(1964);

            this.departmentInfoLast.Anchor = (AnchorStyles)EmbeddedData.ReadInt(1968);
            this.departmentInfoLast.Location = new Point(EmbeddedData.ReadInt(1972), EmbeddedData.ReadInt(1976));
            this.departmentInfoLast.Name = StringTable.ReadString(4301);
            this.departmentInfoLast.Size = new Size(EmbeddedData.ReadInt(1980), EmbeddedData.ReadInt(1984));
            this.departmentInfoLast.TabIndex = EmbeddedData.ReadInt(1988);
            this.departmentInfoLast.Text = StringTable.ReadString(4284);
            this.departmentInfoLast.TextAlign = (ContentAlignment)EmbeddedData.ReadInt(1992);

            this.ordersLast.Anchor = (AnchorStyles)EmbeddedData.ReadInt(1996);
            this.ordersLast.Location = new Point(EmbeddedData.ReadInt(2000), EmbeddedData.ReadInt(2004));
            this.ordersLast.Name = StringTable.ReadString(4354);
            this.ordersLast.Size = new Size(EmbeddedData.ReadInt(2008), EmbeddedData.ReadInt(2012));
            this.ordersLast.TabIndex = EmbeddedData.ReadInt(2016);
            this.ordersLast.Text = StringTable.ReadString(4284);
            this.ordersLast.TextAlign = (ContentAlignment)EmbeddedData.ReadInt(2020);

            this.providersLast.Anchor = (AnchorStyles)EmbeddedData.ReadInt(2024);
            this.providersLast.Location = new Point(EmbeddedData.ReadInt(2028), EmbeddedData.ReadInt(2032));
            this.providersLast.Name = StringTable.ReadString(4391);
            this.providersLast.Size = new Size(EmbeddedData.ReadInt(2036), EmbeddedData.ReadInt(2040));
            this.providersLast.TabIndex = EmbeddedData.ReadInt(2044);
            this.providersLast.Text = StringTable.ReadString(4284);
            this.providersLast.TextAlign = (ContentAlignment)EmbeddedData.ReadInt(2048);

            this.appointmentsLast.Anchor = (AnchorStyles)EmbeddedData.ReadInt(2052);
            this.appointmentsLast.Location = new Point(EmbeddedData.ReadInt(2056), EmbeddedData.ReadInt(2060));
            this.appointmentsLast.Name = StringTable.ReadString(4434);
            this.appointmentsLast.Size = new Size(EmbeddedData.ReadInt(2064), EmbeddedData.ReadInt(2068));
            this.appointmentsLast.TabIndex = EmbeddedData.ReadInt(2072);
            this.appointmentsLast.Text = StringTable.ReadString(4284);
            this.appointmentsLast.TextAlign = (ContentAlignment)EmbeddedData.ReadInt(2076);

            this.okButton.DialogResult = (DialogResult)EmbeddedData.ReadInt(2080);
            this.okButton.Location = new Point(EmbeddedData.ReadInt(2084), EmbeddedData.ReadInt(2088));
            this.okButton.Name = StringTable.ReadString(1048);
            this.okButton.Size = new Size(EmbeddedData.ReadInt(2092), EmbeddedData.ReadInt(2096));
            this.okButton.TabIndex = EmbeddedData.ReadInt(2100);
            this.okButton.Text = StringTable.ReadString(828);
            this.okButton.UseVisualStyleBackColor = EmbeddedData.ReadInt(2104) != 0;

            this.cancelButton.DialogResult = (DialogResult)EmbeddedData.ReadInt(2108);
            this.cancelButton.Location = new Point(EmbeddedData.ReadInt(2112), EmbeddedData.ReadInt(2116));
            this.cancelButton.Name = StringTable.ReadString(4483);
            this.cancelButton.Size = new Size(EmbeddedData.ReadInt(2120), EmbeddedData.ReadInt(2124));
            this.cancelButton.TabIndex = EmbeddedData.ReadInt(2128);
            this.cancelButton.Text = StringTable.ReadString(4508);
            this.cancelButton.UseVisualStyleBackColor = EmbeddedData.ReadInt(2132) != 0;

            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new SizeF(EmbeddedData.ReadFloat(2136), EmbeddedData.ReadFloat(2140));
            this.AutoScaleMode = (AutoScaleMode)EmbeddedData.ReadInt(2144);
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(EmbeddedData.ReadInt(2148), EmbeddedData.ReadInt(2152));
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.appointmentsLast);
            this.Controls.Add(this.providersLast);
            this.Controls.Add(this.ordersLast);
            this.Controls.Add(this.departmentInfoLast);
            this.Controls.Add(this.practiceInfoLast);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.appointments);
            this.Controls.Add(this.orders);
            this.Controls.Add(this.providers);
            this.Controls.Add(this.practiceInfo);
            this.FormBorderStyle = (FormBorderStyle)EmbeddedData.ReadInt(2156);
            this.MaximizeBox = EmbeddedData.ReadInt(2160) != 0;
            this.MinimizeBox = EmbeddedData.ReadInt(2164) != 0;
            this.Name = StringTable.ReadString(4521);
            this.SizeGripStyle = (SizeGripStyle)EmbeddedData.ReadInt(2168);
            this.StartPosition = (FormStartPosition)EmbeddedData.ReadInt(2172);
            this.Text = StringTable.ReadString(4558);
            this.TopMost = EmbeddedData.ReadInt(2176) != 0;
            this.ResumeLayout();
        }
    }
}
