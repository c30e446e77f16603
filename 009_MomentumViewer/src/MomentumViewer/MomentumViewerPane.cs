/*
 * Shows DICOM datasets as images in a WinForms control and lets the mouse change frame, zoom, pan
 * and window/level. Each drawing step goes through a RenderAssistant: IndexChanged loads a dataset
 * into it and sets the window, the mouse handlers change its parameters, and OnPaint asks it to
 * draw the current frame before copying its bitmap and drawing text on top. lastFilterMode is
 * shared by the mouse handlers and painting: it is true while a button is held, and in AutoFilter
 * mode frames are then drawn unfiltered. Every method that uses the assistant returns early when
 * it could not be created.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

using DICOMSharp.Data;
using DICOMSharp.Data.Tags;
using DICOMSharp.Imaging;

namespace MomentumViewer {
    public class MomentumViewerPane : UserControl {
        /// <summary>
        /// AlwaysFilter passes filter = true to Draw on every paint, AutoFilter only while no mouse
        /// button is held, and NeverFilter never does.
        /// </summary>
        public enum FilteringModeType { AlwaysFilter = 0, AutoFilter = 1, NeverFilter = 2 }

        /// <summary>
        /// Set to false when the RenderAssistant constructor throws; OnPaint then draws nothing.
        /// </summary>
        public bool bInitSucceeded;
		public FilteringModeType FilteringMode;
		public bool showOverlay;
		public bool showImageInfo;
		// Whether images load in the background, and whether the pane stays empty while a cine plays.
		public bool bAsyncLoadImage;
		public bool noAutoStand;

        /// <summary>
        /// Updated on every mouse move, so the drag deltas are measured from the previous event,
        /// not from the press.
        /// </summary>
        private Point lastMouseDown;
        /// <summary>
        /// True from MouseDown until MouseUp; MouseMove ignores moves while it is false.
        /// </summary>
        private bool lastFilterMode;

        private readonly RenderAssistant ra;
        /// <summary>
        /// frame picks the dataset in dicomData; frameIndex picks the frame inside it and is kept
        /// between 1 and ra.Maximum - 1.
        /// </summary>
        private readonly List<DICOMData> dicomData;
        /// <summary>
        /// Set once a dataset has been read; while false, OnPaint shows "No image".
        /// </summary>
        private bool doFilter;
        private int frame;
        private int frameIndex;
		/// <summary>
		/// Y position of the overlay text and of the image info line.
		/// </summary>
		private int verticalOffset;
        /// <summary>
        /// Holds the transfer syntax UID of the current dataset, shown at the bottom right.
        /// </summary>
        private string info;
        /// <summary>
        /// IndexChanged runs the auto window only while this is false; ResetWindowLevel and
        /// left-dragging both set it to false.
        /// </summary>
        private bool doAutoWindow;
        private IContainer components;

        public MomentumViewerPane() {
            bInitSucceeded = true;
            FilteringMode = FilteringModeType.AutoFilter;
            showOverlay = true;
            info = string.Empty;
            InitializeComponent();
            // The wheel handler is attached here rather than in InitializeComponent.
            MouseWheel += onMouseWheel;
            // These styles are turned on after InitializeComponent has already set
            // DoubleBuffered.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
            // If the RenderAssistant constructor throws, ra stays null and every method that
            // checks it does nothing.
            try {
                dicomData = new List<DICOMData>();
                ra = new RenderAssistant();
            } catch (Exception x) {
                //could not start rendering assistant,
                bInitSucceeded = false;
                DialogResult res = MessageBox.Show(x.Message, "Error");
            }
            if (bInitSucceeded) {
                // Initalized
                PerformLayout();
                // OnResize raises Resize, so ImagePanel_Resize sizes the assistant to the control
                // before anything is drawn.
                OnResize(EventArgs.Empty);
            }
        }

        //adds a new dicom image list
        public void AddImage(DICOMData data) {
            dicomData.Add(data);
            // Only the first dataset is loaded; later ones are just stored, and the shown dataset
            // stays at frame, which is 0 after ClearImages.
            if (dicomData.Count == 1) {
                //previous source did not exist, change current image
                IndexChanged();
            }
            Refresh();
        }

        //empty the source dataset
        public void ClearImages() {
            dicomData.Clear();
            frame = 0;
            // 1 is the lowest valid frame index; doFilter = false makes OnPaint show "No image"
            // until the next load.
            frameIndex = 1;
            info = string.Empty;
            doFilter = false;
            Invalidate();
            Update();
        }

        public void SetFrameIndex(int iIndex) {
            if (ra == null) {
                return;
            }
            // Out-of-range requests are ignored rather than clamped, and no repaint is started.
            if (iIndex < 1 || iIndex >= ra.Maximum) {
                return;
            }
            frameIndex = iIndex;
        }

        public void ResetWindowLevel() {
            if (ra != null) {
                // Clearing the flag and reloading the current dataset runs the auto window again.
                doAutoWindow = false;
                IndexChanged();
            }
        }

        //resets the user changed parameters for the image
        public void ResetView() {
            if (ra != null) {
                ra.ResetParameters();
                Refresh();
            }
        }

		/// <summary>
		/// Scrolls the images to the top of the area they are shown in.
		/// </summary>
		public void SetScrollArea(Rectangle area) {
			SetVerticalOffset(area.Top);
		}

		public void SetVerticalOffset(int offset) {
			verticalOffset = offset;
			Refresh();
		}

        private void MoveSelect(int delta) {
            if (ra == null) {
                return;
            }
            if (delta == 0) {
                return;
            }
            if (dicomData.Count == 0) {
                return;
            }
            // Only the sign of delta matters, so each wheel event moves one frame. With Maximum
            // 10, stepping down from 1 gives 0 and wraps to 9, and stepping up from 9 gives 10 and
            // wraps to 1.
            if (delta > 0) {
                frameIndex += 1;
            } else {
                frameIndex -= 1;
            }
            if (frameIndex < 1) {
                frameIndex = ra.Maximum - 1;
            } else if (frameIndex >= ra.Maximum) {
                frameIndex = 1;
            }
            Refresh();
        }

        private void IndexChanged() {
            if (ra == null) {
                return;
            }
            if (dicomData.Count > 0) {
                if (frame >= 0 && frame < dicomData.Count) {
                    // The transfer syntax is read before the dataset is handed to the assistant.
                    info = GetDICOMElementValue(dicomData[frame], DICOMTags.TransferSyntaxUID, string.Empty);
                    ra.Read(dicomData[frame]);
                    doFilter = true;
                    frameIndex = 1;
                    if (!doAutoWindow) {
                        // If the auto window throws, a fixed window of 2000 and level of 1000 are
                        // used instead.
                        try {
                            ra.AutoWindow(frameIndex);
                        } catch {
                            ra.Window = 2000;
                            ra.Level = 1000;
                        }
                    }
                    Refresh();
                }
            }
        }

        private string GetDICOMElementValue(DICOMData dd, uint attribute, string noValueMessage) {
            if (dd.Elements.Contains(attribute)) {
                // NUL padding becomes spaces, so a value made only of padding counts as blank and
                // yields noValueMessage.
                string value = dd[attribute].ValueAsString.Replace('\0', ' ');
                if (string.IsNullOrWhiteSpace(value)) {
                    return noValueMessage;
                } else {
                    return value;
                }
            }
            return noValueMessage;
        }

        //main paint function if no image exists or paint did not succeed then no image will be shown
        private void OnPaint(object sender, PaintEventArgs e) {
            if (ra == null) {
                return;
            }
            // If any of these holds, the pane is filled black with "No image" 20 pixels above its
            // bottom edge.
            if (dicomData.Count == 0 || !doFilter || frameIndex < 1 || frameIndex >= ra.Maximum) {
                e.Graphics.FillRectangle(new SolidBrush(Color.Black), ClientRectangle);
                e.Graphics.DrawString("No image", SystemFonts.DefaultFont, new SolidBrush(Color.White), new PointF(10f, Height - 20));
                return;
            }
            Stopwatch sw = Stopwatch.StartNew(); //time to render
            sw.Start();
            bool filter = FilteringMode == FilteringModeType.AlwaysFilter || (FilteringMode == FilteringModeType.AutoFilter && !lastFilterMode);
			string ex = string.Empty;
			try {
				ra.Draw(frameIndex, filter);
			}
			catch (Exception x) {
				ex = x.Message;
			}
            // Ticks are turned into milliseconds: 5,000,000 ticks at a Frequency of 10,000,000
            // give 500.
            int renderTimeMS = Convert.ToInt32(1000f * sw.ElapsedTicks / Stopwatch.Frequency);
            int drawTimeMS = 0;
            string s;
            SizeF sz, sz2;
			string str;
            // If drawing failed, the exception message is shown in red, centred vertically on
            // black, and the info block below is then drawn even when showImageInfo is false.
            if (!string.IsNullOrEmpty(ex)) {
                e.Graphics.FillRectangle(new SolidBrush(Color.Black), ClientRectangle);
                sz2 = e.Graphics.MeasureString(ex, SystemFonts.DefaultFont);
                e.Graphics.DrawString(ex, SystemFonts.DefaultFont, new SolidBrush(Color.Red), new PointF(10f, (Height - sz2.Height) / 2f));
            } else {
                sw.Restart();
                e.Graphics.DrawImage(ra.Bitmap, new Point(10, 10));
                // With the overlay hidden, painting stops here, so the image info and timing text
                // are skipped too.
                if (!showOverlay) {
                    return;
                }
                // The pieces are joined into one string whose \n entries split it into five lines;
                // the frame shown is frameIndex + 1 against ra.Maximum.
                string[] lines = new string[14];
                lines[0] = "Frame: ";
                lines[1] = (frameIndex + 1).ToString();
                lines[2] = " / ";
                lines[3] = ra.Maximum.ToString();
                lines[4] = "\nW/L: ";
                lines[5] = ra.Window.ToString();
                lines[6] = " / ";
                lines[7] = ra.Level.ToString();
                lines[8] = "\nZoom: ";
                lines[9] = ra.Zoom.ToString();
                lines[10] = "\nCenterX: ";
                lines[11] = ra.CenterX.ToString();
                lines[12] = "\nCenterY: ";
                lines[13] = ra.CenterY.ToString();
                str = string.Concat(lines);
                e.Graphics.DrawString(str, SystemFonts.DefaultFont, new SolidBrush(Color.White), new PointF(10f, verticalOffset));
            }
            if (showImageInfo || !string.IsNullOrEmpty(ex)) {
                s = string.Empty;
                if (string.IsNullOrEmpty(ex)) {
                    // The bitmap size is shown only when drawing succeeded.
                    s = ra.Bitmap.Width + "x" + ra.Bitmap.Height + " ";
                }
                s = s + GetDICOMElementValue(dicomData[frame], DICOMTags.PhotometricInterpretation, string.Empty);
                sz = e.Graphics.MeasureString(s, SystemFonts.DefaultFont);
                // Right-aligned to the clip rectangle's right edge, on the same row as the
                // overlay; the transfer syntax goes in the bottom right corner.
                e.Graphics.DrawString(s, SystemFonts.DefaultFont, new SolidBrush(Color.White), new PointF(e.ClipRectangle.Right - sz.Width, verticalOffset));
                str = "Transfer Syntax: " + info;
                sz2 = e.Graphics.MeasureString(str, SystemFonts.DefaultFont);
                e.Graphics.DrawString(str, SystemFonts.DefaultFont, new SolidBrush(Color.White), new PointF(e.ClipRectangle.Right - sz2.Width, Height - sz2.Height));
            }
            // After a successful draw this measures the time from sw.Restart, covering the blit
            // and the text. In the error path the stopwatch was not restarted, so the figure also
            // includes the failed draw.
            drawTimeMS = Convert.ToInt32(1000f * sw.ElapsedTicks / Stopwatch.Frequency);
			string[] units = {
					"Draw: ",
					renderTimeMS.ToString(),
					" Paint: ",
					drawTimeMS.ToString(),
					" ms"};
            str = string.Concat(units);
            sz2 = e.Graphics.MeasureString(str, SystemFonts.DefaultFont);
            e.Graphics.DrawString(str, SystemFonts.DefaultFont, new SolidBrush(Color.White), new PointF(10f, Height - sz2.Height));
        }

        private void onMouseWheel(object sender, MouseEventArgs e) {
            if (ra == null) {
                return;
            }
            if (e.Delta == 0) {
                return;
            }
            // Ctrl with the wheel zooms by a factor of 1.1 per event: 1.0 becomes 1.1, then 1.21,
            // and a step the other way divides by 1.1.
            if ((ModifierKeys & Keys.Control) > Keys.None) {
                // CTRL is held, zoom
                if (e.Delta > 0) {
                    ra.Zoom *= 1.1f;
                } else if (e.Delta < 0) {
                    ra.Zoom /= 1.1f;
                }
                Refresh();
                return;
            }
            MoveSelect(e.Delta);
        }

        private void ImagePanel_MouseDown(object sender, MouseEventArgs e) {
            lastMouseDown = e.Location;
            // Any button starts a drag, and AutoFilter painting stays unfiltered until MouseUp.
            lastFilterMode = true;
        }

        private void ImagePanel_MouseMove(object sender, MouseEventArgs e) {
            if (ra == null) {
                return;
            }
            if (!lastFilterMode) {
                return;
            }
            int dx, dy;
            dx = e.Location.X - lastMouseDown.X;
            dy = e.Location.Y - lastMouseDown.Y;
            lastMouseDown = e.Location;

            if (dx == 0 && dy == 0) {
                return; //mouse hasn't moved
            }
            // With Alt held, the left button pans and the right button zooms, in when dragging up
            // and out when dragging down; with both buttons held, both apply.
            if ((Control.ModifierKeys & Keys.Alt) > Keys.None) {
                if ((e.Button & MouseButtons.Left) > MouseButtons.None) {
                    // hold alt to pan
                    ra.CenterX += dx * ra.Width;
                    ra.CenterY += dy * ra.Width;
                }
                if ((e.Button & MouseButtons.Right) > MouseButtons.None) {
                    // hold alt + right click to zoom
                    if (dy < 0) {
                        ra.Zoom *= 1.1f;
					} else if (dy > 0) {
						ra.Zoom /= 1.1f;
					}
                }
                Refresh();
                return;
            }
            if ((e.Button & MouseButtons.Left) > MouseButtons.None) {
                //drag to adjust brightness and contrast
                unchecked { ra.Window += (short)dx; }
                if (ra.Window < 1) {
                    ra.Window = 1;
                }
                unchecked { ra.Level += (short)dy; }
                doAutoWindow = false; //do not auto set the window level
                Refresh();
            }
        }

        private void ImagePanel_MouseUp(object sender, MouseEventArgs e) {
            lastFilterMode = false;
            // Only AutoFilter paints differently after release, because filtering turns back on,
            // so the other modes skip the repaint.
            if (FilteringMode == FilteringModeType.AutoFilter) {
                Refresh();
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Designer Code

        private void ImagePanel_Resize(object sender, EventArgs e) {
            if (ra != null) {
                // Keeps the assistant's size the same as the control's.
                ra.Size = new Size(Width, Height);
                Refresh();
            }
        }

        /// <summary>
        /// Attaches the paint, mouse button and resize handlers; the wheel handler is attached in
        /// the constructor.
        /// </summary>
        private void InitializeComponent() {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            DoubleBuffered = true;
            Name = "MomentumViewerPane";
            Paint += OnPaint;
            MouseDown += ImagePanel_MouseDown;
            MouseMove += ImagePanel_MouseMove;
            MouseUp += ImagePanel_MouseUp;
            Resize += ImagePanel_Resize;
            ResumeLayout(false);
        }

        #endregion
    }
}
