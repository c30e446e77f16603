/*
 * Refreshes the form from one row of the main grid. It copies that row's cells into form fields
 * and, when either time value from DestinationPath comes back as DateTime.MinValue, shows a
 * message and substitutes replacement times. It then rebuilds the link label from the two print
 * values and sets footer visibility. Finally it queries MySQL for rows matching StudyIdSource,
 * fills ExportTypeBox with one entry per returned row and updates speedLabel. An early return at
 * any guard leaves every later control as it was.
 */
using System;
using System.Data;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using Singletons;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        private void RefreshExportLinks()
        {
            // The whole refresh is skipped while isKeyboardShortcutsOn is false, so nothing below
            // runs and the fields keep their previous values.
            if (!isKeyboardShortcutsOn)
            {
                return;
            }
            // Leaves when the primary table does not hold more rows than the embedded threshold,
            // so the fixed grid row read next is expected to exist.
            if (PrimaryDataSet.Tables[EmbeddedData.ReadInt(18508)].Rows.Count <= EmbeddedData.ReadInt(18512))
            {
                return;
            }

            // Every cell read in this method comes from this single grid row, whose index is read
            // from EmbeddedData, not from the current selection.
            DataGridViewCellCollection cells = dataGrid.Rows[EmbeddedData.ReadInt(18516)].Cells;
            // Each cell value passes through BooleanParser.Invoke with a flag, and the resulting
            // string is kept in a form field for other members to read.
            StudyIdSource = BooleanParser.Invoke(cells[StringTable.ReadString(49920)].Value, EmbeddedData.ReadInt(18520) != 0);
            SecondaryCode = BooleanParser.Invoke(cells[StringTable.ReadString(49937)].Value, EmbeddedData.ReadInt(18524) != 0);
            DestinationPath = BooleanParser.Invoke(cells[StringTable.ReadString(48426)].Value, EmbeddedData.ReadInt(18528) != 0);
            emailSubject = BooleanParser.Invoke(cells[StringTable.ReadString(49948)].Value, EmbeddedData.ReadInt(18532) != 0);
            // Both times come from DestinationPath: the start time with an empty second argument
            // and the end time with emailSubject.
            exportStartTime = Holder018.Invoke(DestinationPath, "");
            exportEndTime = Holder018.Invoke(DestinationPath, emailSubject);

            // If either value is DateTime.MinValue, the user sees a message built from the path
            // and subject. The end time is replaced first, and the start time is then derived from
            // it by reference, so these two assignments must stay in this order.
            if (exportStartTime == DateTime.MinValue || exportEndTime == DateTime.MinValue)
            {
                string[] message = new string[EmbeddedData.ReadInt(18536)];
                message[EmbeddedData.ReadInt(18540)] = StringTable.ReadString(49963);
                message[EmbeddedData.ReadInt(18544)] = DestinationPath;
                message[EmbeddedData.ReadInt(18548)] = StringTable.ReadString(1194);
                message[EmbeddedData.ReadInt(18552)] = emailSubject;
                message[EmbeddedData.ReadInt(18556)] = InstanceHolder036.Invoke();
                message[EmbeddedData.ReadInt(18560)] = InstanceHolder036.Invoke();
                message[EmbeddedData.ReadInt(18564)] = StringTable.ReadString(50050);
                MessageBox.Show(string.Concat(message));
                exportEndTime = Holder0443.Invoke();
                exportStartTime = StringRefFormatter.Invoke(ref exportEndTime);
            }

            FileSuffix = BooleanParser.Invoke(cells[StringTable.ReadString(44392)].Value, EmbeddedData.ReadInt(18568) != 0);
            ReferringPhysician = BooleanParser.Invoke(cells[StringTable.ReadString(44407)].Value, EmbeddedData.ReadInt(18572) != 0);
            PerformingPhysician = BooleanParser.Invoke(cells[StringTable.ReadString(50107)].Value, EmbeddedData.ReadInt(18576) != 0);
            AccessionNumber = BooleanParser.Invoke(cells[StringTable.ReadString(44441)].Value, EmbeddedData.ReadInt(18580) != 0);
            SourcePath = BooleanParser.Invoke(cells[StringTable.ReadString(50134)].Value, EmbeddedData.ReadInt(18584) != 0);
            printFilmSize = BooleanParser.Invoke(cells[StringTable.ReadString(50153)].Value, EmbeddedData.ReadInt(18588) != 0);
            printLayoutName = BooleanParser.Invoke(cells[StringTable.ReadString(50182)].Value, EmbeddedData.ReadInt(18592) != 0);
            // printCopies is reset on every refresh and is never read from the row.
            printCopies = string.Empty;

            // Links and text are cleared first, so no link from the previous row survives when
            // neither print value is set.
            websiteLinkLabel.Links.Clear();
            websiteLinkLabel.Text = string.Empty;

            // When both print values are empty, the footer is set from an embedded flag if
            // ExportFailCode is not the default; otherwise a visible footer is set from another
            // embedded flag.
            if (!string.IsNullOrEmpty(printFilmSize) || !string.IsNullOrEmpty(printLayoutName))
            {
                contextLabel.Visible = EmbeddedData.ReadInt(18596) != 0;
                if (!footerPanel.Visible)
                {
                    footerPanel.Visible = EmbeddedData.ReadInt(18600) != 0;
                }

                // Values that match any of the three strings tested through SharedInstanceHolder37
                // are shown raw after a prefix. Other values go through Holder0353, and text is
                // built only if that returns a non-empty result.
                if (!string.IsNullOrEmpty(printFilmSize))
                {
                    if (SharedInstanceHolder37.Invoke(printFilmSize, StringTable.ReadString(50223))
                        || SharedInstanceHolder37.Invoke(printFilmSize, StringTable.ReadString(50230))
                        || SharedInstanceHolder37.Invoke(printFilmSize, StringTable.ReadString(50245)))
                    {
                        websiteLinkLabel.Text = StringTable.ReadString(50260) + printFilmSize;
                    }
                    else
                    {
                        string filmId = Holder0353.Invoke(printFilmSize);
                        if (!string.IsNullOrEmpty(filmId))
                        {
                            websiteLinkLabel.Text = StringTable.ReadString(50307)
                                + IntegerConverter.Invoke(Holder027.Invoke(filmId, EmbeddedData.ReadInt(18604)))
                                + StringTable.ReadString(8860);
                        }
                    }
                    // The link starts at an embedded offset and runs for the whole current text
                    // length, and the raw printFilmSize is attached to it.
                    LinkLabel.Link filmLink = websiteLinkLabel.Links.Add(EmbeddedData.ReadInt(18608), websiteLinkLabel.Text.Length);
                    SingletonHolder123.Invoke(filmLink, StringTable.ReadString(50352));
                    LinkTagSetter.Invoke(filmLink, printFilmSize);
                }

                if (!string.IsNullOrEmpty(printLayoutName))
                {
                    string layoutText;
                    // The layout value is tested against the same three strings as the film value,
                    // and only the prefixes differ.
                    if (SharedInstanceHolder37.Invoke(printLayoutName, StringTable.ReadString(50223))
                        || SharedInstanceHolder37.Invoke(printLayoutName, StringTable.ReadString(50230))
                        || SharedInstanceHolder37.Invoke(printLayoutName, StringTable.ReadString(50245)))
                    {
                        layoutText = StringTable.ReadString(50433) + printLayoutName;
                    }
                    else
                    {
                        string layoutId = Holder0353.Invoke(printLayoutName);
                        // An empty result from Holder0353 leaves layoutText empty, so the link
                        // added below has zero length.
                        layoutText = string.IsNullOrEmpty(layoutId) ? string.Empty : StringTable.ReadString(50480)
                            + IntegerConverter.Invoke(Holder027.Invoke(layoutId, EmbeddedData.ReadInt(18612)))
                            + StringTable.ReadString(8860);
                    }
                    // The old text is kept first because the layout link's start is its length
                    // plus an embedded offset. For example, 12 characters of film text give a
                    // start of 12 plus that offset, with layoutText.Length as the link's length.
                    string labelText = websiteLinkLabel.Text;
                    websiteLinkLabel.Text = labelText + StringTable.ReadString(50525) + layoutText;
                    LinkLabel.Link layoutLink = websiteLinkLabel.Links.Add(labelText.Length + EmbeddedData.ReadInt(18616), layoutText.Length);
                    SingletonHolder123.Invoke(layoutLink, StringTable.ReadString(50536));
                    LinkTagSetter.Invoke(layoutLink, printLayoutName);
                }
            }
            else if (ExportFailCode != default(PelvoNo.ExportFailCode))
            {
                if (!footerPanel.Visible)
                {
                    footerPanel.Visible = EmbeddedData.ReadInt(18620) != 0;
                }
            }
            else if (footerPanel.Visible)
            {
                footerPanel.Visible = EmbeddedData.ReadInt(18624) != 0;
            }

            // Only the catch block below assigns this flag again, so a fill that does not throw
            // keeps this starting value.
            bool loaded = EmbeddedData.ReadInt(18628) != 0;
            // A null connection calls SingletonHolder041 and returns before ExportTypeBox is
            // touched; a connection that was opened is disposed when the using block ends.
            using (MySqlConnection connection = Holder0562.Invoke(database, EmbeddedData.ReadInt(18632) != 0))
            {
                if (connection == null)
                {
                    SingletonHolder041.Invoke();
                    return;
                }
                // AppendResults picks which of two table names goes into the query.
                string table = AppendResults ? StringTable.ReadString(50630) : StringTable.ReadString(50617);
                string query = InstanceHolder096.Invoke(StringTable.ReadString(49807), table, StringTable.ReadString(50649), "@studyId");
                try
                {
                    using (MySqlDataAdapter adapter = new MySqlDataAdapter(query, connection))
                    {
                        // The study identifier is bound as the @studyId parameter rather than
                        // written into the query text.
                        adapter.SelectCommand.Parameters.AddWithValue("@studyId", StudyIdSource);
                        // Clearing first keeps rows from the previous study out of the refilled
                        // set.
                        TertiaryDataSet.Clear();
                        adapter.Fill(TertiaryDataSet);
                    }
                }
                catch
                {
                    // Any exception from the fill is swallowed here, and only this flag records
                    // it.
                    loaded = EmbeddedData.ReadInt(18636) != 0;
                }
            }

            if (!loaded)
            {
                // Returning here leaves ExportTypeBox and speedLabel showing the previous study's
                // entries.
                return;
            }

            ExportTypeBox.Items.Clear();
            // RetryCount holds the number of rows returned, not a count of attempts.
            RetryCount = TertiaryDataSet.Tables[EmbeddedData.ReadInt(18640)].Rows.Count;
            if (RetryCount > EmbeddedData.ReadInt(18644))
            {
                if (RetryCount > EmbeddedData.ReadInt(18648))
                {
                    // An extra leading item is added when the count exceeds a second embedded
                    // threshold, so the item count can exceed RetryCount by one.
                    ExportTypeBox.Items.Add(StringTable.ReadString(50686));
                }
                for (int index = EmbeddedData.ReadInt(18652); index < RetryCount; index += EmbeddedData.ReadInt(18668))
                {
                    DataRow row = TertiaryDataSet.Tables[EmbeddedData.ReadInt(18656)].Rows[index];
                    // Each entry is the folder column, a separator, a prefix and the file column,
                    // joined in that order.
                    string folder = BooleanParser.Invoke(row[StringTable.ReadString(50713)], EmbeddedData.ReadInt(18660) != 0) + StringTable.ReadString(13295);
                    string file = StringTable.ReadString(50730) + BooleanParser.Invoke(row[StringTable.ReadString(50747)], EmbeddedData.ReadInt(18664) != 0);
                    string entry = folder + file;
                    ExportTypeBox.Items.Add(entry);
                }
                ExportTypeBox.SelectedIndex = EmbeddedData.ReadInt(18672);

                int shown;
                if (RetryCount > EmbeddedData.ReadInt(18676))
                {
                    // Above a further embedded threshold, an embedded amount is subtracted from
                    // the item count before it appears in speedLabel.
                    shown = ExportTypeBox.Items.Count - EmbeddedData.ReadInt(18680);
                }
                else
                {
                    shown = ExportTypeBox.Items.Count;
                }
                speedLabel.Text = StringTable.ReadString(50766) + Convert.ToString(shown) + StringTable.ReadString(50783);
            }
            else
            {
                speedLabel.Text = StringTable.ReadString(49658);
            }

            if (ExportTypeBox.Items.Count == 0)
            {
                // An empty box, whether because too few rows came back or because every threshold
                // failed, leads to ControlRemover acting on what SingletonHolder0174 returns for
                // thumbnailPanel.
                ControlRemover.Invoke(SingletonHolder0174.Invoke(thumbnailPanel));
            }
        }
    }
}
