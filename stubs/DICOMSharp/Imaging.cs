// The imaging and file-reading side of the DICOMSharp stand-in, written from the calls of the viewer:
// a data set's frames rendered through the fo-dicom stand-in with a window and level, and scaled by
// a zoom; a Part 10 file read into a data set.
using System;
using System.Drawing;
using System.Linq;
using Dicom;
using Dicom.Imaging;
using DICOMSharp.Data;
using DICOMSharp.Logging;

namespace DICOMSharp.Imaging
{
	/// <summary>
	/// Renders the frames of one image, counted from 1 to Maximum - 1, as Bitmap.
	/// </summary>
	public class RenderAssistant
	{
		DicomDataset _Dataset;

		public int Maximum { get; private set; } = 1;
		public double Window { get; set; }
		public double Level { get; set; }
		public float Zoom { get; set; } = 1f;
		public int CenterX { get; set; }
		public int CenterY { get; set; }
		public Bitmap Bitmap { get; private set; }
		public int Width => Bitmap == null ? 0 : Bitmap.Width;
		/// <summary>
		/// The area the frame is fitted into (keeping its proportions) before the zoom; empty for
		/// the frame's own size.
		/// </summary>
		public Size Size { get; set; }

		/// <summary>
		/// Takes the image of the data set (read again from its file).
		/// </summary>
		public void Read(DICOMData data)
		{
			_Dataset = DicomFile.Open(data.SourceFile.FileName()).Dataset;
			Maximum = DicomPixelData.Create(_Dataset).NumberOfFrames + 1;
			ResetParameters();
		}

		/// <summary>
		/// The window and level that span the frame's values (grey images).
		/// </summary>
		public void AutoWindow(int frame)
		{
			DicomPixelData pixels = DicomPixelData.Create(_Dataset);
			byte[] data = pixels.GetFrame(frame - 1).Data;
			bool wide = pixels.BitsAllocated > 8, signed = pixels.PixelRepresentation == 1;
			double slope = _Dataset.TryGetSingleValue(DicomTag.RescaleSlope, out double s) ? s : 1;
			double intercept = _Dataset.TryGetSingleValue(DicomTag.RescaleIntercept, out double i) ? i : 0;
			var values = Enumerable.Range(0, pixels.Width * pixels.Height * pixels.SamplesPerPixel)
				.Select(p => (wide ? (signed ? BitConverter.ToInt16(data, p * 2) : BitConverter.ToUInt16(data, p * 2)) : (signed ? (sbyte)data[p] : data[p])) * slope + intercept)
				.ToList();
			double min = values.Min(), max = values.Max();
			Window = Math.Max(1, max - min);
			Level = (max + min) / 2;
		}

		public void ResetParameters()
		{
			Zoom = 1f;
			CenterX = 0;
			CenterY = 0;
		}

		/// <summary>
		/// Renders the frame with the window and level (where set) at the zoom; filter smooths the
		/// scaling.
		/// </summary>
		public void Draw(int frame, bool filter)
		{
			if (Window > 0)
			{
				_Dataset.AddOrUpdate(DicomTag.WindowCenter, Level);
				_Dataset.AddOrUpdate(DicomTag.WindowWidth, Window);
			}
			using (Bitmap frameImage = new DicomImage(_Dataset).RenderImage(frame - 1).AsClonedBitmap())
			{
				double fit = Size.IsEmpty ? 1 : Math.Min((double)Size.Width / frameImage.Width, (double)Size.Height / frameImage.Height);
				var scaled = new Bitmap(Math.Max(1, (int)(frameImage.Width * fit * Zoom)), Math.Max(1, (int)(frameImage.Height * fit * Zoom)));
				using (Graphics g = Graphics.FromImage(scaled))
				{
					g.InterpolationMode = filter ? System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic : System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
					g.DrawImage(frameImage, 0, 0, scaled.Width, scaled.Height);
				}
				Bitmap?.Dispose();
				Bitmap = scaled;
			}
		}
	}
}

namespace DICOMSharp.IO
{
	public static class DICOMReader
	{
		public static bool readDICOMFile(DICOMData data, string fileName, bool loadPixelData, ILogger logger)
		{
			return data.ParseFile(fileName, loadPixelData, logger);
		}

		/// <summary>
		/// True when the data set has the file meta information of a Part 10 file and an instance.
		/// </summary>
		public static bool verifyDICOMFormat(DICOMData data)
		{
			return data.Elements.Contains(Data.Tags.DICOMTags.TransferSyntaxUID) && data.Elements.Contains(Data.Tags.DICOMTags.SOPInstanceUID);
		}
	}
}
