/*
 * Sets up MainForm's controls and handles a group of its form, menu and button events: opening
 * pending files on load, composing a text from a folder path, processing a study or export through
 * ProcessDicomSeriesSync, building a web mockup from a template file, opening an Excel
 * configuration form, keeping the splitter position and switching between full and limited edition
 * modes. The edition switches assign RetryCount, and both the export and mockup handlers return at
 * once when it is zero. The Assembly* properties read attributes of the executing assembly. Most
 * constants, array sizes, slot indices and texts come from EmbeddedData and StringTable lookups by
 * numeric key.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using PelvoNo;
using Singletons;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        void InitializeControls()
        {
            InstanceHolder13.Invoke(statusTimer);
            // The int handed to boldButton is a stored factor times baseFontSize, passed through
            // SingletonHolder1263 and then truncated by the cast.
            Holder137.Invoke(boldButton, (int)SingletonHolder1263.Call(EmbeddedData.ReadDouble(20156) * InstanceHolder055.Call(ref baseFontSize)));
            FontProperty.Invoke(boldButton, SingletonHolder1032.Call(SharedInstanceHolder42.Invoke(boldButton), (FontStyle)EmbeddedData.ReadInt(20164)));
            SharedInstanceHolder108.Invoke(dragModeCheckBox, ValueHolder.Value);
        }
        /// <summary>
        /// Passes refreshTimer to InstanceHolder13 and opens pending files only once viewerPane
        /// exists; with a null pane nothing is opened.
        /// </summary>
        void HandleFormLoad2(object sender, EventArgs e)
        {
            InstanceHolder13.Invoke(refreshTimer);
            if (viewerPane != null)
            {
                OpenPendingFiles();
            }
        }
        /// <summary>
        /// Has two outcomes depending on Holder0273's check of folderPath. If the check fails, it
        /// returns a fixed string combined with folderPath and skips every later step. Otherwise it
        /// fills a string array, passes it to SingletonHolder1072, hands that result and a path
        /// under Holder1273's folder to SingletonHolder1383, and returns the same result through
        /// StringWrapper.
        /// </summary>
        string BuildNotificationText(string folderPath, string argument)
        {
            string html_path;
            if (Holder0273.Call(folderPath))
            {
                html_path = PathCombiner.Call(folderPath, StringTable.ReadString(55521));
            }
            else
            {
                return PathCombiner.Call(StringTable.ReadString(55540), folderPath);
            }
            // summary_message stays empty unless SingletonHolder19 accepts html_path, so its array
            // slot can hold an empty string.
            string summary_message = string.Empty;
            if (SingletonHolder19.Call(html_path))
            {
                summary_message = StringTable.ReadString(55583);
            }
            // The array size and every slot index come from EmbeddedData; the assignments
            // interleave fixed StringTable pieces with the runtime values Holder1273's result,
            // summary_message, html_path and argument.
            string[] array_strings = StringArrayFactory.CreateStringArray(EmbeddedData.ReadInt(20168));
            array_strings[EmbeddedData.ReadInt(20172)] = Holder1273.Call();
            array_strings[EmbeddedData.ReadInt(20176)] = StringTable.ReadString(55590);
            array_strings[EmbeddedData.ReadInt(20180)] = summary_message;
            array_strings[EmbeddedData.ReadInt(20184)] = StringTable.ReadString(55625);
            array_strings[EmbeddedData.ReadInt(20188)] = html_path;
            array_strings[EmbeddedData.ReadInt(20192)] = StringTable.ReadString(55634);
            array_strings[EmbeddedData.ReadInt(20196)] = argument;
            array_strings[EmbeddedData.ReadInt(20200)] = StringTable.ReadString(55679);
            string excutable_commands = SingletonHolder1072.Call(array_strings);
            SingletonHolder1383.Call(PathCombiner.Call(Holder1273.Call(), StringTable.ReadString(55694)), excutable_commands);
            return StringWrapper.Call(excutable_commands);
        }
        /// <summary>
        /// True only when processing succeeds and Holder0273 also accepts the returned StudyPath; a
        /// successful run whose StudyPath fails that check returns false. On failure the result is
        /// a stored int compared with zero.
        /// </summary>
        bool ProcessStudyFile(string inputPath)
        {
            ProcessDICOMSeriesRet retvals = ProcessDicomSeriesSync(inputPath, (ImageProcessMode)EmbeddedData.ReadInt(20204), InstanceHolder085.Invoke(SingletonHolder1342.Call()), SingletonHolder1363.Call());
            if (retvals.Success)
            {
                return Holder0273.Call(retvals.StudyPath);
            }
            return EmbeddedData.ReadInt(20208) != 0;
        }

        /// <summary>
        /// Falls back to the assembly's file name without extension when there is no
        /// AssemblyTitleAttribute or its Title is empty; only the first attribute found is used.
        /// </summary>
        public string AssemblyTitle
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    if (titleAttribute.Title != "")
                    {
                        return titleAttribute.Title;
                    }
                }
                return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        public string AssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// This and the getters below return an empty string, not null, when the attribute is
        /// absent, and otherwise use the first attribute returned.
        /// </summary>
        public string AssemblyDescription
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length == 0)
                {
                    return String.Empty;
                }
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        public string AssemblyProduct
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                {
                    return String.Empty;
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public string AssemblyCopyright
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                {
                    return String.Empty;
                }
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        public string AssemblyCompany
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0)
                {
                    return String.Empty;
                }
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }

        /// <summary>
        /// Returns at once when RetryCount is zero. Otherwise it goes on only when Holder0072
        /// returns false and Holder0273 returns true for the same value derived from
        /// SingletonHolder1342. A failed ProcessStudyFile on exportTemplateName shows a message and
        /// stops before any popup is built.
        /// </summary>
        void OnExportRequested(object sender, EventArgs e)
        {
            if (RetryCount == 0)
            {
                return;
            }
            {
                if (Holder0072.Call(InstanceHolder085.Invoke(SingletonHolder1342.Call())) == false)
                {
                    if (Holder0273.Call(InstanceHolder085.Invoke(SingletonHolder1342.Call())) == true)
                    {
                        if (ProcessStudyFile(exportTemplateName) == false)
                        {
                            DialogResult result = Holder1532.Call(StringTable.ReadString(51993));
                            return;
                        }
                        // The popup text places PatientId, PatientName and the formatted
                        // PatientBirthDate in slots separated by the same StringTable piece.
                        string[] array_strings = StringArrayFactory.CreateStringArray(EmbeddedData.ReadInt(20252));
                        array_strings[EmbeddedData.ReadInt(20256)] = PatientId;
                        array_strings[EmbeddedData.ReadInt(20260)] = StringTable.ReadString(40618);
                        array_strings[EmbeddedData.ReadInt(20264)] = PatientName;
                        array_strings[EmbeddedData.ReadInt(20268)] = StringTable.ReadString(40618);
                        array_strings[EmbeddedData.ReadInt(20272)] = ValueFormatter.Call(PatientBirthDate);
                        string tmp_str = SingletonHolder1072.Call(array_strings);
                        ShowPopup(StringTable.ReadString(55729), tmp_str, (PopupNotificationType)EmbeddedData.ReadInt(20276), EmbeddedData.ReadInt(20280));
                        SingletonHolder0222.Invoke(popupNotifiers);
                    }
                }
            }
        }
        /// <summary>
        /// Stops early on any of three conditions: RetryCount is zero, m_WebExportEnabled is false,
        /// or SharedInstanceHolder130 returns true for actionButton2, which also shows a message.
        /// It continues only when the folder dialog result equals a stored value.
        /// </summary>
        void GenerateWebMockup(object sender, EventArgs e)
        {
            if (RetryCount == 0)
            {
                return;
            }
            if (m_WebExportEnabled == false)
            {
                return;
            }
            if (SharedInstanceHolder130.Invoke(actionButton2))
            {
                DialogResult result = Holder1532.Call(StringTable.ReadString(51386));
                return;
            }
            if ((int)SharedInstanceHolder100.Invoke(folderBrowserDialog) == EmbeddedData.ReadInt(20284))
            {
                // The template collection is passed to SingletonHolder113 before lines are
                // appended to it below, and the template folder is reassigned on every run, so the
                // file is always looked up under Holder1273's folder.
                SingletonHolder113.Invoke(momentumTools.m_WebMockupTemplate);
                momentumTools.m_WebMockupTemplateFolder = PathCombiner.Call(Holder1273.Call(), StringTable.ReadString(55758));
                string html_path = InstanceHolder18.Call(momentumTools.m_WebMockupTemplateFolder, StringTable.ReadString(32973), momentumTools.m_WebMockupTemplateFileName);
                if (SingletonHolder19.Call(html_path))
                {
                    using (StreamReader reader = SingletonHolder0794.Call(html_path))
                    {
                        // Reads until the stream reports its end, appending each line to
                        // m_WebMockupTemplate; the using block disposes the reader even if a read
                        // throws.
                        while (StreamEndCheck.Invoke(reader) == false) {
                            InstanceHolder097.Invoke(momentumTools.m_WebMockupTemplate, LineReader.Invoke(reader));
                        }
                    }
                    // Processes ExportPath into the folder picked in the dialog with a name from
                    // TempFileNamer; SingletonHolder0242 receives a fixed file name in that folder
                    // only when processing succeeds.
                    if (ProcessDicomSeriesSync(ExportPath, (ImageProcessMode)EmbeddedData.ReadInt(20288), SingletonHolder0234.Invoke(folderBrowserDialog), TempFileNamer.Call()).Success)
                    {
                        SingletonHolder0242.Call(PathCombiner.Call(SingletonHolder0234.Invoke(folderBrowserDialog), StringTable.ReadString(55783)));
                    }
                }
                else
                {
                    // When SingletonHolder19 rejects html_path, a message built around that path
                    // is shown and no processing runs.
                    DialogResult result = Holder1532.Call(InstanceHolder18.Call(StringTable.ReadString(55804), html_path, StringTable.ReadString(55837)));
                }
            }
        }
        /// <summary>
        /// When Holder0072 returns false for exportFormatName, the form receives the RetStr of
        /// processing that name with an empty string as the third argument and is then shown;
        /// otherwise only a two-string message appears.
        /// </summary>
        void OpenExcelConfig(object sender, EventArgs e)
        {
            if (Holder0072.Call(exportFormatName) == false)
            {
                ExcelConfigForm form = Holder0313.Call();
                SingletonHolder1275.Invoke(form, ProcessDicomSeriesSync(exportFormatName, (ImageProcessMode)EmbeddedData.ReadInt(20292), string.Empty, SingletonHolder1363.Call()).RetStr);
                DialogResult result = Holder098.Invoke(form);
            }
            else
            {
                DialogResult result = SingletonHolder27.Call(StringTable.ReadString(55862), StringTable.ReadString(55985));
            }
        }
        /// <summary>
        /// The target is a form value scaled by the ratio of two stored doubles. If the splitter
        /// differs from it, the current value is saved in progressPercent before the target is set;
        /// if it already equals the target, the saved value is put back. With target 300 and
        /// current 200, one call saves 200 and sets 300, and the next finds 300 and restores 200,
        /// so repeated calls toggle.
        /// </summary>
        void UpdateSplitterDistance(object sender, EventArgs e)
        {
            int new_value = SingletonHolder87.Call(NumberConverter.Call(InstanceHolder104.Call(this)) * EmbeddedData.ReadDouble(20296) / EmbeddedData.ReadDouble(20304));
            if (SingletonHolder82.Invoke(splitContainer) != new_value)
            {
                progressPercent = SingletonHolder82.Invoke(splitContainer);
                Holder0132.Invoke(splitContainer, new_value);
            }
            else
            {
                Holder0132.Invoke(splitContainer, progressPercent);
            }
        }
        void OnSplitterMoved(object sender, SplitterEventArgs e)
        {
            // Updates the zoom track bar before laying out the controls, passing on the same
            // sender and event args.
            UpdateZoomTrackBar();
            LayoutControls(sender, e);
        }
        void OnFullEditionCheck(object sender, EventArgs e)
        {
            // Switches only when SingletonHolder0503 returns false for layoutMenuItem.
            if (SingletonHolder0503.Invoke(layoutMenuItem) == false)
            {
                EnableFullEdition();
            }
        }
        void OnFreeEditionCheck(object sender, EventArgs e)
        {
            // Switches only when SingletonHolder0503 returns false for printMenuItem.
            if (SingletonHolder0503.Invoke(printMenuItem) == false)
            {
                EnableLimitedEdition();
            }
        }
        /// <summary>
        /// Assigns RetryCount, the enabled or checked states of both edition menu items,
        /// AppendResults and openImageMenuItem from stored values, retitles sidebarGroupBox and
        /// refreshes the page list with an empty string.
        /// </summary>
        void EnableFullEdition()
        {
            RetryCount = EmbeddedData.ReadInt(20312);
            SharedInstanceHolder68.Invoke(printMenuItem, EmbeddedData.ReadInt(20316) != 0);
            SharedInstanceHolder68.Invoke(layoutMenuItem, EmbeddedData.ReadInt(20320) != 0);
            AppendResults = EmbeddedData.ReadInt(20324) != 0;
            SharedInstanceHolder56.Invoke(openImageMenuItem, EmbeddedData.ReadInt(20328) != 0);
            Holder0382.Invoke(sidebarGroupBox, StringTable.ReadString(56018));
            RefreshPageList("");
        }
        /// <summary>
        /// Makes the same kinds of assignments as EnableFullEdition from its own stored keys, but
        /// only when m_FreeEdition is false; otherwise the call changes nothing.
        /// </summary>
        void EnableLimitedEdition()
        {
            if (m_FreeEdition == false)
            {
                RetryCount = EmbeddedData.ReadInt(20332);
                SharedInstanceHolder68.Invoke(layoutMenuItem, EmbeddedData.ReadInt(20336) != 0);
                SharedInstanceHolder68.Invoke(printMenuItem, EmbeddedData.ReadInt(20340) != 0);
                AppendResults = EmbeddedData.ReadInt(20344) != 0;
                SharedInstanceHolder56.Invoke(openImageMenuItem, EmbeddedData.ReadInt(20348) != 0);
                Holder0382.Invoke(sidebarGroupBox, StringTable.ReadString(56043));
                RefreshPageList("");
            }
        }
    }
}
