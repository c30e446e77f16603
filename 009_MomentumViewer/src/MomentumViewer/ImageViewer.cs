/*
 * A WinForms control that paints one image scaled to fit its client area without changing the
 * image's aspect ratio, together with a frame, lines for the hidden state, a highlight when
 * active, an index label and cine duration text with an icon. LoadImage reads a file and keeps a
 * resized copy in imageBitmap. OnPaint scales that copy again to the current control size. While
 * no bitmap is loaded, OnPaint uses DefWidth and DefHeight to shape an empty placeholder. Layout
 * numbers and thresholds come from EmbeddedData, text comes from StringTable, and the label
 * content follows the shared IndexBoxHandler.Instance settings.
 */
using PelvoNo;
using Singletons;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
namespace MomentumViewer
{
public class ImageViewer : System.Windows.Forms.UserControl
{
#region Fields (13)
private string imageInstanceUID;
private int imageInstanceNumber;
private int imageIndex;
private System.Drawing.Image imageBitmap;
private string imageLocation;
private bool bisactive;
private bool isthumbnail;
private bool iscine;
private int cineduration;
private bool hidden;
private int def_width;
private int def_height;
private System.ComponentModel.IContainer components;
#endregion Fields

#region Constructors (1)
public ImageViewer()
{
this.DoubleBuffered=true;
this.ResizeRedraw=true;
this.Dock= DockStyle.Fill;
// A nonzero stored value starts the control in the active, highlighted state.
this.bisactive = EmbeddedData.ReadInt(29288) != 0;
this.InstanceNumber = EmbeddedData.ReadInt(29292);
this.ImageIndex = EmbeddedData.ReadInt(29296);
// These sizes matter only while imageBitmap is null, where they set the placeholder's shape.
this.DefWidth = 600;
this.DefHeight = 450;
// InitializeComponent runs last, so its settings, including the black background and the 440x456
// size, override anything set before it.
InitializeComponent();
}
#endregion Constructors

#region Properties (12)
public string InstanceUID
{
	get { return imageInstanceUID; }
	set { imageInstanceUID = value; }
}
public int InstanceNumber
{
	get { return imageInstanceNumber; }
	set { imageInstanceNumber = value; }
}
public int ImageIndex
{
	get { return imageIndex; }
	set { imageIndex = value; }
}
public Image ImageBitmap
{
	get { return imageBitmap;}
	set { imageBitmap=value;}
}
public string ImageLocation
{
	get { return imageLocation; }
	set { imageLocation = value; }
}
public bool IsActive
{
	get { return bisactive; }
	// Repainting here makes the active highlight appear or vanish at once.
	set {bisactive = value;Invalidate();}
}
public bool IsThumbnail
{
	get { return isthumbnail; }
	set { isthumbnail = value; }
}
public bool IsCine
{
	get { return iscine; }
	set { iscine = value; }
}
public int CineDuration
{
	get { return cineduration; }
	set { cineduration = value; }
}
public bool IsHidden
{
	get { return hidden; }
	set { hidden = value; }
}
public int DefWidth
{
	get { return def_width; }
	set { def_width = value; }
}
public int DefHeight
{
	get { return def_height; }
	set { def_height = value; }
}
// Kept for the thumbnail list: the focus border, the frame, the overlay, the interpolation and the
// transparent look of an unselected thumbnail.
public bool FocusBorderEnabled { get; set; } = true;
public bool HasBorder
{
	get { return BorderStyle != BorderStyle.None; }
	set { BorderStyle = value ? BorderStyle.FixedSingle : BorderStyle.None; }
}
public bool ShowOverlay { get; set; }
public InterpolationMode Interpolation { get; set; } = InterpolationMode.HighQualityBicubic;
public bool Transparent
{
	get { return BackColor == Color.Transparent; }
	// Setting this to false always gives Black and does not restore any earlier colour.
	set { BackColor = value ? Color.Transparent : Color.Black; }
}
#endregion Properties

#region Delegates and Events (1)
// Events (1)
public void ImageSizeChanged(object sender, ThumbnailImageEventArgs e)
{
	// Both dimensions take the same value, so the placeholder becomes square; a loaded bitmap
	// ignores these fields.
	def_width = e.Size;
	def_height = e.Size;
	Invalidate();
} // End of ImageSizeChanged
#endregion Delegates and Events

#region Methods (3)
// Public Methods (1)
public void LoadImage(string imageFilename, int width, int height)
{
// Disposing the source releases the file, and the control keeps only the separate resized copy.
using (Image imgSrc = Image.FromFile(imageFilename))
{
	imageLocation = imageFilename;
	int sourceWidth = imgSrc.Width;
	int sourceHeight = imgSrc.Height;
	var ratX = (double)width / sourceWidth;
	var ratY = (double)height / sourceHeight;
	// The smaller ratio lets both sides fit, and it can be above 1 to enlarge. For example,
	// 1000x500 loaded into 200x200 gives ratX 0.2 and ratY 0.4, so the stored bitmap is 200x100.
	double ratio = ratX <= ratY ? ratX : ratY;
	sourceWidth = (int)(sourceWidth * ratio);
	sourceHeight = (int)(sourceHeight * ratio);
	imageBitmap = new Bitmap(sourceWidth, sourceHeight);
	using (Graphics shrinkGraph = Graphics.FromImage(imageBitmap))
	{
		shrinkGraph.InterpolationMode = InterpolationMode.HighQualityBicubic;
		shrinkGraph.DrawImage(imgSrc, 0, 0, sourceWidth, sourceHeight);
	}
}
} // End of LoadImage
// Protected Methods (1)
protected override void OnPaint(PaintEventArgs e)
{
Graphics grfx = e.Graphics;
if (grfx == null) return;

int w = imageBitmap != null ? imageBitmap.Width : def_width;
int h = imageBitmap != null ? imageBitmap.Height : def_height;
// The available area is the control size less margins read from EmbeddedData.
int ctrlaspect_x = this.Width - EmbeddedData.ReadInt(29088);
int ctrlaspect_y = this.Height - EmbeddedData.ReadInt(29092);
double ratx = ((double)ctrlaspect_x / w); // Get scale ratio to maintain image aspect
double raty = ((double)ctrlaspect_y / h);
// This uses the same fit as LoadImage. For example, a 200x100 bitmap in a 400x400 area gives ratx
// 2 and raty 4, so it is drawn at 400x200.
double ratio = (double)ratx <= (double)raty ? ratx : raty;

h = (int)(h * ratio);
w = (int)(w * ratio);
// The leftover space on each axis is divided by a stored divisor and added to a stored base
// offset.
int ctrloffset_x = EmbeddedData.ReadInt(29096) + (ctrlaspect_x - w) / EmbeddedData.ReadInt(29100); // Offset
int ctrloffset_y = EmbeddedData.ReadInt(29104) + (ctrlaspect_y - h) / EmbeddedData.ReadInt(29108);

if (imageBitmap == null)
{
	grfx.FillRectangle(new SolidBrush(AppTheme.Default.GetControlBackColor()), ctrloffset_x, ctrloffset_y, w, h);
}

grfx.DrawRectangle(new Pen(AppTheme.Default.GetControlForeColor()), ctrloffset_x, ctrloffset_y, w, h); // draw image frame

// The loop runs for i = 1 and i = 3, drawing two lines in the background colour along the bottom
// and two along the right of the frame.
if (hidden)
{
	for (int i = 1; i < 4; i += 2)
	{
		grfx.DrawLine(new Pen(AppTheme.Default.GetControlBackColor()), new System.Drawing.Point(ctrloffset_x + 1, ctrloffset_y + h + EmbeddedData.ReadInt(29120) + i), new System.Drawing.Point(ctrloffset_x + w + EmbeddedData.ReadInt(29124), ctrloffset_y + h + EmbeddedData.ReadInt(29128) + i));
		grfx.DrawLine(new Pen(AppTheme.Default.GetControlBackColor()), new System.Drawing.Point(ctrloffset_x + w + EmbeddedData.ReadInt(29132) + i, ctrloffset_y + EmbeddedData.ReadInt(29136)), new System.Drawing.Point(ctrloffset_x + w + EmbeddedData.ReadInt(29140) + i, ctrloffset_y + h + EmbeddedData.ReadInt(29144)));
	}
}
if (imageBitmap != null)
{
	// The image is drawn after the frame and the hidden-state lines, so it covers them inside its
	// rectangle.
	grfx.DrawImage(imageBitmap, ctrloffset_x, ctrloffset_y, w, h); // draw image itself
}
if (bisactive)
{
	// The highlight is drawn after the image so it stays on top; the second rectangle starts one
	// pixel further out to thicken the edge.
	grfx.DrawRectangle(new Pen(Color.FromArgb(255, 132, 79, 164), 3), ctrloffset_x, ctrloffset_y, w, h);
	grfx.DrawRectangle(new Pen(Color.FromArgb(255, 132, 79, 164), 3), ctrloffset_x - 1, ctrloffset_y - 1, w + 1, h + 1);
}
// No label or duration text is drawn when ImageIndex equals this stored value.
if (ImageIndex != EmbeddedData.ReadInt(29180))
{
	string index;
	// In overlay mode the label shows InstanceNumber or ImageIndex, and thumbnails also get a
	// suffix string. Outside overlay mode, only thumbnails get a fixed string, and an empty label
	// is skipped.
	if (IndexBoxHandler.Instance.IsOverlay)
	{
		if (IndexBoxHandler.Instance.ShowInstanceNo)
		{
			int instNum = InstanceNumber;
			index = instNum.ToString();
		}
		else
		{
			int imgIndex = ImageIndex;
			index = imgIndex.ToString();
		}
		if (IsThumbnail)
		{
			index += StringTable.ReadString(91067);
		}
	}
	else if (IsThumbnail)
	{
		index = StringTable.ReadString(91086);
	}
	else
	{
		index = string.Empty;
	}
	
	if (!Utils.IsStringEmpty(index))
	{
		Font indexfont = new Font(StringTable.ReadString(974), EmbeddedData.ReadFloat(29184));
		SolidBrush textbrush = new SolidBrush(AppTheme.Default.GetTextBackColor());
		float x = EmbeddedData.ReadFloat(29188);
		float y = EmbeddedData.ReadFloat(29192);
		grfx.DrawString(index, indexfont, textbrush, x, y); // Draw the number of the current image
	}
	if(IsCine)
	{
		if (CineDuration > EmbeddedData.ReadInt(29196))
		{
			Font indexfont = new Font(StringTable.ReadString(974), EmbeddedData.ReadFloat(29200));
			SolidBrush textbrush = new SolidBrush(AppTheme.Default.GetTextActionBackground());
			// The position is measured from the scaled image size, not from the frame offset, and
			// is scaled by the global ScalingFactor.
			float x = w - EmbeddedData.ReadFloat(29204) * PelvoNo.Constants.Globals.ScalingFactor.Width;
			float y = h - EmbeddedData.ReadFloat(29208) * PelvoNo.Constants.Globals.ScalingFactor.Height;
			var picker = new TimeSpan();
			// CineDuration is passed as seconds, so values above 59 carry into minutes: 75 adds 1
			// minute 15 seconds.
			picker = new TimeSpan(EmbeddedData.ReadInt(29212), EmbeddedData.ReadInt(29216), CineDuration);
			// Converting to DateTime allows the m:ss format, which prints minutes within the hour
			// and seconds; any hours are not shown.
			var shown = new DateTime(picker.Ticks);
			grfx.DrawString( shown.ToString("m\\:ss"), indexfont, textbrush, x, y);
		}
	}
}
// The video icon is drawn for any cine image, even when the label block was skipped, and it is
// placed relative to the control size.
if (IsCine)
{

	grfx.DrawIcon(Utils.videoIcon,
		new Rectangle( Width / EmbeddedData.ReadInt(29220) - EmbeddedData.ReadInt(29224),
		Height / EmbeddedData.ReadInt(29228) - EmbeddedData.ReadInt(29232),
		(int)(EmbeddedData.ReadFloat(29236) * PelvoNo.Constants.Globals.ScalingFactor.Width),
		(int)(EmbeddedData.ReadFloat(29240) * PelvoNo.Constants.Globals.ScalingFactor.Height)));
}
} // End of OnPaint
// Private Methods (1)
private void InitializeComponent()
{
this.SuspendLayout();
//
// ImageViewer
//
this.BackColor = System.Drawing.Color.Black;
this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
this.Dock = DockStyle.Fill;
this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
this.DoubleBuffered = true;
this.Margin = new System.Windows.Forms.Padding(5);
this.Name = "ImageViewer";
this.Size = new System.Drawing.Size(440, 456);
this.ResumeLayout(false);
}
#endregion Methods

private void ImageViewer_SizeChanged(object sender, EventArgs e)
{
	// Resizing triggers a full repaint, so the fit and offsets are recomputed.
	Invalidate();
}

protected override void Dispose(bool disposing)
{
	// The components container is released only on an explicit Dispose, and the base class is
	// always called after it.
	if (disposing)
	{
		if (components != null)
		{
			components.Dispose();
		}
	}
	base.Dispose(disposing);
}
} // End of Class ImageViewer
} // End of Namespace
