/*
 * Opens a DICOM file into the viewer and sizes the data grid's columns. OpenDicomFile may first
 * turn the requested path into a converted file, load that into a new DICOMData and hand it to
 * viewerPane, then call SingletonHolder054 on any converted file. AdjustColumnWidths walks the
 * grid's columns to set headers and widths scaled by Globals.ScalingFactor. It sums those widths
 * and gives the recorded stretch column the width left over.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using DICOMSharp.Data;
using PelvoNo.Constants;
using Singletons;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        private void OpenDicomFile(string requestQualifier)
        {
            // path starts as the request and is swapped for convertedPath only when
            // SingletonHolder1075 succeeds.
            string path = requestQualifier;
            // convertedPath stays empty unless the conversion branch runs, so the step after the
            // try block skips it.
            string convertedPath = string.Empty;
            try
            {
                DICOMData data;
                // When SingletonHolder19 rejects the request itself, two sibling paths are built
                // from the same parts and differ only in their final string-table piece.
                if (!SingletonHolder19.Invoke(requestQualifier))
                {
                    string sourcePath = InstanceHolder096.Invoke(SharedInstanceHolder119.Invoke(requestQualifier), StringTable.ReadString(32973), SingletonHolder1055.Invoke(requestQualifier), StringTable.ReadString(48168));
                    if (SingletonHolder19.Invoke(sourcePath))
                    {
                        convertedPath = InstanceHolder096.Invoke(SharedInstanceHolder119.Invoke(requestQualifier), StringTable.ReadString(32973), SingletonHolder1055.Invoke(requestQualifier), StringTable.ReadString(48189));
                        // On failure the dialog is shown and the method returns from inside the
                        // try, so the step after the try block never runs.
                        if (SingletonHolder1075.Invoke(sourcePath, convertedPath))
                        {
                            path = convertedPath;
                        }
                        else
                        {
                            DialogResult result = Holder1532.Invoke(PathCombiner.Invoke(StringTable.ReadString(48198), sourcePath));
                            return;
                        }
                    }
                }
                // The new DICOMData is filled by Holder125 from path before viewerPane gets it, so
                // a failing load leaves the pane as it was.
                data = Holder0742.Invoke();
                Holder125.Call(data, path, EmbeddedData.ReadInt(17884) != 0, logListener);
                // The pane goes through SentinelDefaultHolder111 before SingletonHolder0673 passes
                // it the new data.
                SentinelDefaultHolder111.Call(viewerPane);
                SingletonHolder0673.Call(viewerPane, data);
            }
            catch (Exception ex)
            {
                // A message is shown only when Holder0043 matches the value taken from the
                // exception. Any other exception is dropped without notice.
                if (Holder0043.Invoke(SingletonHolder1432.Call(SingletonHolder37.Call(ex)), StringTable.ReadString(48243)))
                {
                    // In this branch the dialog also depends on EmptyValueChecker accepting the
                    // result of SingletonHolder1342.
                    if (Holder101.Invoke(SingletonHolder1432.Call(SingletonHolder37.Call(ex)), StringTable.ReadString(48288)))
                    {
                        if (EmptyValueChecker.Call(SingletonHolder1342.Invoke()))
                        {
                            DialogResult result = Holder1532.Invoke(InstanceHolder096.Invoke(StringTable.ReadString(48375), requestQualifier, StringTable.ReadString(13295), ExceptionMessageFormatter.Call(ex)));
                        }
                    }
                    else
                    {
                        Holder1532.Invoke(InstanceHolder096.Invoke(StringTable.ReadString(48375), requestQualifier, StringTable.ReadString(13295), ExceptionMessageFormatter.Call(ex)));
                    }
                }
            }

            // This runs after a normal load and after a caught exception, and it acts on
            // convertedPath only when the conversion step set it. Any error from
            // SingletonHolder054 is ignored.
            if (!Holder0072.Invoke(convertedPath))
            {
                if (SingletonHolder19.Invoke(convertedPath))
                {
                    try
                    {
                        SingletonHolder054.Invoke(convertedPath);
                    }
                    catch
                    { }
                }
            }
        }
        
        /// <summary>
        /// A grid with no columns is left unchanged.
        /// </summary>
        private void AdjustColumnWidths()
        {
            if (InstanceHolder148.Call(Holder0712.Call(dataGrid)) == 0)
            {
                return;
            }

            // usedWidth adds up the widths set in the loop. stretchColumnIndex keeps its start
            // value unless a column matches the name from entry 5120.
            int usedWidth = EmbeddedData.ReadInt(17888);
            int stretchColumnIndex = EmbeddedData.ReadInt(17892);
            IEnumerator columnsEnumerator = SingletonHolder1512.Call(Holder0712.Call(dataGrid));
            // The enumerator is walked by hand, and the finally block disposes it if it implements
            // IDisposable, even when the loop throws.
            try
            {
                while (SentinelHolder118.Call(columnsEnumerator))
                {
                    DataGridViewColumn col = DataGridViewColumnCast.ToDataGridViewColumn(SentinelHolder084.Call(columnsEnumerator));
                    int newWidth = EmbeddedData.ReadInt(17896);
                    // For this column, the result of SingletonHolder82 on splitContainer is
                    // checked against two thresholds in turn, and the first one it passes picks
                    // the width.
                    if (Holder101.Invoke(ColumnNameAccessor.Call(col), StringTable.ReadString(5088)))
                    {
                        HeaderSetter.Call(col, StringTable.ReadString(5099));
                        if (SingletonHolder82.Call(splitContainer) > EmbeddedData.ReadInt(17900))
                        {
                            newWidth = EmbeddedData.ReadInt(17904);
                        }
                        else if (SingletonHolder82.Call(splitContainer) > EmbeddedData.ReadInt(17908))
                        {
                            newWidth = EmbeddedData.ReadInt(17912);
                        }
                        else
                        {
                            newWidth = EmbeddedData.ReadInt(17916);
                        }
                    }
                    else if (Holder101.Invoke(ColumnNameAccessor.Call(col), StringTable.ReadString(5120)))
                    {
                        HeaderSetter.Call(col, StringTable.ReadString(5135));
                        // This column's index is saved, and its width is set after the loop from
                        // whatever space is left.
                        stretchColumnIndex = Holder0793.Call(col);
                    }
                    else if (Holder101.Invoke(ColumnNameAccessor.Call(col), StringTable.ReadString(5160)))
                    {
                        HeaderSetter.Call(col, StringTable.ReadString(5185));
                        newWidth = EmbeddedData.ReadInt(17920);
                    }
                    else if (Holder101.Invoke(ColumnNameAccessor.Call(col), StringTable.ReadString(48426)))
                    {
                        HeaderSetter.Call(col, StringTable.ReadString(48441));
                        newWidth = EmbeddedData.ReadInt(17924);
                        ColumnStyler.Call(col, EmbeddedData.ReadInt(17928));
                    }
                    else
                    {
                        // Columns whose name matches none of the branches only get
                        // SingletonHolder0144 with a flag and keep the default newWidth.
                        SingletonHolder0144.Call(col, EmbeddedData.ReadInt(17932) != 0);
                    }

                    if (SingletonHolder027.Call(col))
                    {
                        // Only columns that pass SingletonHolder027 and this Holder0043 check get
                        // a width here. The width is newWidth times the factor read from
                        // Globals.ScalingFactor, passed through SingletonHolder87.
                        if (Holder0043.Invoke(ColumnNameAccessor.Call(col), StringTable.ReadString(5120)))
                        {
                            WidthSetter.Call(col, SingletonHolder87.Invoke(NumberConverter.Invoke(newWidth) * InstanceHolder055.Invoke(ref Globals.ScalingFactor)));
                            usedWidth += SingletonHolder132.Call(col);
                        }
                    }
                }
            }
            finally
            {
                IDisposable disposable = DisposableAsCast.AsDisposable(columnsEnumerator);
                if (disposable != null)
                {
                    Holder102.Call(disposable);
                }
            }

            // The stretch column is sized only when its index and usedWidth both pass their
            // thresholds.
            if (stretchColumnIndex > EmbeddedData.ReadInt(17936) && usedWidth > EmbeddedData.ReadInt(17940))
            {
                DataGridViewColumn lastCol = InstanceHolder031.Call(Holder0712.Call(dataGrid), stretchColumnIndex);
                int slack = EmbeddedData.ReadInt(17944);
                if (SingletonHolder82.Call(splitContainer) > EmbeddedData.ReadInt(17948))
                {
                    // When the split container passes its threshold, slack is InstanceHolder104 of
                    // the grid minus usedWidth minus a margin, with a floor under it. Otherwise
                    // slack keeps its fixed start value.
                    slack = InstanceHolder104.Call(dataGrid) - usedWidth - EmbeddedData.ReadInt(17952);
                    if (slack < EmbeddedData.ReadInt(17956))
                    {
                        slack = EmbeddedData.ReadInt(17960);
                    }
                }
                WidthSetter.Call(lastCol, slack);
            }
        }
    }
}
