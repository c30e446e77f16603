/*
 * Handles the thumbnail strip of the main form. A thumbnail handled by OnPanelDragOver becomes
 * selected, either alone or, when dragModeCheckBox is checked, toggled and optionally
 * range-extended. It is then shown either as cine media or as a DICOM file in the viewer pane.
 * Outside drag mode it starts a move drag, and dropping it on another thumbnail reorders the
 * strip. imagePaths is kept parallel to the panel's child order, so reorders move both and lookups
 * use the child index. pageWidth counts active thumbnails, and the remaining handlers react to
 * resizing and refresh the record grid on a timer.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PelvoNo;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Clears every selection and the active count, leaving no current viewer.
        /// </summary>
        private void RestoreLayout()
        {
            currentViewer = null;
            int i = 0;
            while (i < thumbnailPanel.Controls.Count)
            {
                ((ImageViewer) thumbnailPanel.Controls[i]).IsActive = false;

                i += 1;
            }

            pageWidth = 0;
        }

        private void OnThumbnailMouseDown(object sender, MouseEventArgs e)
        {
        }

        private void OnThumbnailMouseUp(object sender, MouseEventArgs e)
        {
        }

        private void OnPanelDragDrop(object sender, DragEventArgs e)
        {
            OnDragDrop(e);
            // Only a dragged ImageViewer triggers a reorder; other dropped data is left to
            // OnDragDrop.
            if (e.Data.GetData(typeof(ImageViewer).ToString()) != null)
            {
                var control = (FlowLayoutPanel) (sender as ImageViewer).Parent;

                var newIndex = control.Controls.GetChildIndex(sender as ImageViewer);

                var dragged = (ImageViewer) e.Data.GetData(typeof(ImageViewer).ToString());

                var oldIndex = control.Controls.GetChildIndex(dragged);

                if (oldIndex != newIndex)
                {
                    // The path list moves the same way as the control. For example, oldIndex 1 and
                    // newIndex 3 removes the path at 1 and inserts it at 3, which keeps
                    // imagePaths[i] matching child i.
                    control.Controls.SetChildIndex(dragged, newIndex);
                    var movedPath = imagePaths[oldIndex];
                    imagePaths.RemoveAt(oldIndex);
                    imagePaths.Insert(newIndex, movedPath);
                    // Renumbers every thumbnail after the move. With four thumbnails and
                    // IncludeMenuItem checked they get 4, 3, 2 and 1; otherwise they get 0 to 3.
                    for (var i = 0; i < control.Controls.Count; i++)
                    {
                        var control_i = (ImageViewer) control.Controls[i];
                        if (IncludeMenuItem.Checked)
                            control_i.ImageIndex = control.Controls.Count - i;
                        else
                            control_i.ImageIndex = i;
                    }
                    control.AutoScrollPosition = control.PointToClient(new Point(e.X, e.Y));
                    actionButton2.Enabled = true;
                }
            }
        }

        private void OnPanelDragOver(object sender, MouseEventArgs e)
        {
            // In single-select mode the previous selection is dropped before the new thumbnail is
            // taken.
            if (!dragModeCheckBox.Checked)
            {
                if (currentViewer != null)
                {
                    currentViewer.IsActive = false;
                }
                pageWidth = 0;
            }

            currentViewer = (ImageViewer) sender;

            // In drag mode a click toggles the thumbnail and adjusts the count by one; otherwise
            // the clicked thumbnail becomes the only active one.
            if (dragModeCheckBox.Checked)
            {
                currentViewer.IsActive = !currentViewer.IsActive;
                if (currentViewer.IsActive)
                    pageWidth = pageWidth + 1;
                else
                    pageWidth = pageWidth - 1;
            }
            else
            {
                currentViewer.IsActive = true;
                pageWidth = 1;
            }

            if (currentViewer.IsCine && !string.IsNullOrEmpty(CinePlayerPath))
            {
                viewerPane.Visible = false;
                // The media path is derived from the image path at this thumbnail's child index.
                // The MP4 file is tried first, then the WMV file, and nothing plays if neither
                // exists.
                if (m_CineLicensed)
                {
                    var i_index = ((FlowLayoutPanel) (sender as ImageViewer).Parent).Controls.GetChildIndex(sender as ImageViewer);
                    var s_image_path = imagePaths[i_index];
                    var s_media_path = PelvoNo.Utils.Utils.GetCineMp4FilePath(s_image_path);
                    var s_alternate_path = PelvoNo.Utils.Utils.GetCineWmvFilePath(s_image_path);
                    if (File.Exists(s_media_path))
                        PlayMedia(s_media_path);
                    else if (File.Exists(s_alternate_path))
                        PlayMedia(s_alternate_path);
                }
            }
            else
            {
                StopMediaPlayer();
                viewerPane.Visible = true;
                var index = thumbnailPanel.Controls.GetChildIndex(currentViewer);
                if (viewerPane != null)
                {
                    // Replaces the pane's contents with the DICOM file at the clicked thumbnail's
                    // index.
                    DisposeViewerPane();
                    var s_path = imagePaths[index];
                    OpenDicomFile(s_path);
                }
            }

            // Single-select mode ends by starting a move drag with the thumbnail as data, which
            // OnPanelDragDrop later reads.
            if (!dragModeCheckBox.Checked)
            {
                OnMouseDown(e);
                DoDragDrop(sender, DragDropEffects.Move);
                return;
            }

            if (allowWrapSelect)
            {
                // Range selection takes the first other active thumbnail as the anchor, or 0 if
                // there is none, and activates every thumbnail strictly between it and the click.
                // For example, clicking 5 with 2 active sets 4 and 3 active.
                var newIndex = thumbnailPanel.Controls.IndexOf(currentViewer);
                var oldIndex = 0;
                var j = 0;
                while (j < thumbnailPanel.Controls.Count)
                {
                    if (((ImageViewer) thumbnailPanel.Controls[j]).IsActive && j != newIndex)
                    {
                        oldIndex = j;
                        break;
                    }

                    j += 1;
                }

                int k;
                if (oldIndex > newIndex)
                    for (k = newIndex + 1; k < oldIndex; k += 1)
                        ((ImageViewer) thumbnailPanel.Controls[k]).IsActive = true;
                else
                    for (k = newIndex - 1; k > oldIndex; k -= 1)
                        ((ImageViewer) thumbnailPanel.Controls[k]).IsActive = true;

                // Because the range fill can activate several thumbnails, the count is rebuilt
                // from scratch.
                pageWidth = 0;
                var l = 0;
                while (l < thumbnailPanel.Controls.Count)
                {
                    if (((ImageViewer) thumbnailPanel.Controls[l]).IsActive)
                        pageWidth += 1;
                    l += 1;
                }
            }
        }

        private void OnPanelMouseMove(object sender, MouseEventArgs e)
        {
        }

        private void OnPanelResize(object sender, EventArgs e)
        {
            if (thumbnailPanel.Controls.Count > 0)
            {
                // Only raised when thumbnails exist, so that they are re-laid out with the current
                // ScrollStep.
                imageSizeChanged(this, new ThumbnailImageEventArgs(ScrollStep));
            }
        }

        private void OnFormShown(object sender, EventArgs e)
        {
            ResizeSidebar();
        }

        private void OnRefreshTick(object sender, EventArgs e)
        {
            if (autoRefreshEnabled)
            {
                if (isRecentListChanged)
                {
                    // The flag stays cleared while loading and while any error box is open, so
                    // ticks that fire meanwhile skip the reload. It is restored afterwards so that
                    // later ticks load again.
                    isRecentListChanged = false;
                    try
                    {
                        if (dataGrid.DataSource != null) LoadRecords();
                    }
                    catch (Exception ex)
                    {
                        var message = string.Concat("Error: ", ex.Message);
                        if (ex.InnerException != null)
                            message = string.Concat(message, Environment.NewLine,
                                ex.InnerException.Message);

                        var result = MessageBox.Show(message);
                    }

                    isRecentListChanged = true;
                }
            }
        }
    }
}
