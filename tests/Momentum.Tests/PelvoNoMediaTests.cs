/*
 * Writes small uncompressed 8-bit DICOM inputs through the Dicom helper into a per-test folder. It
 * then checks the media jobs against pixel values that those inputs make predictable. The checks
 * cover two renderers on grey and RGB frames and the stitching of two bitmaps into one PNG. A
 * ten-frame cine is turned into AVI, MP4 and GIF, and a text file must be refused. An AVI goes to
 * WebM through an ffmpeg found beside a set startup path, and report demographics are written to a
 * spreadsheet. Cine is the shared video input; its frame time and pixel formula fix the expected
 * rate, frame count and sample values.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Accord.Video.FFMPEG;
using Dicom;
using PelvoNo.Media;
using PelvoNo.Utils;
using Xunit;

namespace Momentum.Tests
{
	/// <summary>
	/// 006's media jobs on DICOM files the tests write: rendering, TIFF and stitched exports, cine
	/// conversion, and structured-report demographics to a spreadsheet.
	/// </summary>
	public class PelvoNoMediaTests
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "momentum_media_" + Guid.NewGuid().ToString("N"));

		public PelvoNoMediaTests()
		{
			Directory.CreateDirectory(dir);
		}

		/// <summary>
		/// An uncompressed 8-bit DICOM file: frames × height × width × samples bytes from pixel.
		/// </summary>
		string Dicom(string name, int width, int height, int frames, int samples, Func<int, int, int, int, byte> pixel, Action<DicomDataset> more = null)
		{
			var ds = new DicomDataset();
			ds.AddOrUpdate(DicomTag.SOPClassUID, "1.2.840.10008.5.1.4.1.1.7");
			ds.AddOrUpdate(DicomTag.SOPInstanceUID, "1.2.3." + name.Length);
			ds.AddOrUpdate(DicomTag.Rows, (ushort)height);
			ds.AddOrUpdate(DicomTag.Columns, (ushort)width);
			ds.AddOrUpdate(DicomTag.SamplesPerPixel, (ushort)samples);
			ds.AddOrUpdate(DicomTag.PhotometricInterpretation, samples == 3 ? "RGB" : "MONOCHROME2");
			ds.AddOrUpdate(DicomTag.BitsAllocated, (ushort)8);
			ds.AddOrUpdate(DicomTag.BitsStored, (ushort)8);
			ds.AddOrUpdate(DicomTag.PixelRepresentation, (ushort)0);
			ds.AddOrUpdate(DicomTag.NumberOfFrames, frames.ToString());
			var data = new byte[frames * height * width * samples];
			for (int i = 0; i < data.Length; i++)
				data[i] = pixel(i / (height * width * samples), i / (width * samples) % height, i / samples % width, i % samples);
			ds.AddOrUpdate(DicomTag.PixelData, new[] { data });
			more?.Invoke(ds);
			string path = Path.Combine(dir, name);
			new DicomFile(ds).Save(path);
			return path;
		}

		/// <summary>
		/// Ten 64 × 48 frames at a 100 ms frame time make 10 frames per second. A sample is (x * 4
		/// + f * 20) mod 256, which gives 100 at column 10 of frame 3, the value the AVI check
		/// reads.
		/// </summary>
		string Cine() => Dicom("cine.dcm", 64, 48, 10, 1, (f, y, x, s) => (byte)((x * 4 + f * 20) % 256), ds => ds.AddOrUpdate(DicomTag.FrameTime, "100.0"));

		[Fact]
		public void GreyAndColourFramesRenderWithTheirPixels()
		{
			// Stored columns are 0, 80, 160 and 240, yet the asserts expect column 0 black and
			// column 3 at 255. So this renderer is expected to spread the stored range to full
			// scale, not copy the bytes.
			string grey = Dicom("grey.dcm", 4, 4, 1, 1, (f, y, x, s) => (byte)(x * 80));
			using (Bitmap bmp = MediaUtils.RenderDicomImage(grey, out var bd, out var fd))
				Assert.Equal((0, 255), (bmp.GetPixel(0, 0).R, bmp.GetPixel(3, 2).R));
			var data = new DICOMSharp.Data.DICOMData();
			Assert.True(data.ParseFile(grey, true, null));
			using (Bitmap bmp = MediaUtilsDICOMSharp.RenderDicomImage(data))
				Assert.Equal(255, bmp.GetPixel(3, 0).G);
			string rgb = Dicom("rgb.dcm", 2, 1, 1, 3, (f, y, x, s) => (byte)(s == x ? 200 : 0));
			using (Bitmap bmp = MediaUtils.RenderDicomImage(rgb, out var bd, out var fd))
				Assert.Equal((200, 0, 0, 200), (bmp.GetPixel(0, 0).R, bmp.GetPixel(0, 0).G, bmp.GetPixel(1, 0).R, bmp.GetPixel(1, 0).G));
		}

		[Fact]
		public void StitchingStacksTheImagesAtTheNarrowestWidth()
		{
			// The 40 × 30 image keeps its default zero colour and the 20 × 15 one is white.
			// Stacked at width 20, the first becomes 20 × 15 and the whole is 20 × 30. Point (10,
			// 5) then comes from the first image (red 0) and (10, 22) from the second (red 255).
			var bitmaps = new[] { new Bitmap(40, 30), new Bitmap(20, 15) };
			using (Graphics g = Graphics.FromImage(bitmaps[1]))
				g.Clear(Color.White);
			string stitched = Path.Combine(dir, "stitched.png");
			MediaUtils.ExportStitched(ref bitmaps, stitched, ImageFormat.Png, 50, new System.Collections.Generic.List<int>());
			using (var image = new Bitmap(stitched))
				Assert.Equal((20, 30, 0, 255), (image.Width, image.Height, (int)image.GetPixel(10, 5).R, (int)image.GetPixel(10, 22).R));
		}

		[Fact]
		public void CineBecomesAviVideoAndGifFrameForFrame()
		{
			string cine = Cine();
			var tools = new CineTools();
			string avi = Path.Combine(dir, "cine.avi"), mp4 = Path.Combine(dir, "cine.mp4"), gif = Path.Combine(dir, "cine.gif");
			Assert.True(tools.CreateAVIFromDicomFile(cine, avi, false, false, false).Success);
			Assert.True(tools.ConvertDICOMFileToVideoAsync(cine, mp4, false, false, false, VideoCodec.H264).Result.Success);
			Assert.True(tools.ConvertDICOMFileToGIF(cine, gif, false, out var bd, out var fd));
			foreach (string video in new[] { avi, mp4 })
			{
				using (var reader = new VideoFileReader())
				{
					reader.Open(video);
					Assert.Equal(10.0, reader.FrameRate.Value, 3);
					int frames = 0;
					Bitmap frame;
					while ((frame = reader.ReadVideoFrame()) != null)
					{
						// The post-increment puts the check on the fourth frame read (index 3),
						// which the Cine formula sets to 100. Only the AVI is checked, within 98
						// to 102.
						if (frames++ == 3 && video == avi)
							Assert.InRange(frame.GetPixel(10, 10).R, 98, 102);
						frame.Dispose();
					}
					Assert.Equal(10, frames);
				}
			}
			using (var image = Image.FromFile(gif))
				Assert.Equal(10, image.GetFrameCount(FrameDimension.Time));
			// fo-dicom's GIF writes its frames in batches; the last of three batches is written too.
			// Under a culture whose decimal mark is a comma, the frame time of 100.0 ms still gives 10 cs.
			var culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				// With a batch size of 4, the ten frames are written as 4, 4 and 2. A count of 10
				// below shows the short last batch was kept.
				Assert.True(new CineToolsFoDICOM { m_FrameBatchSize = 4 }.ConvertDICOMFileToGIF(cine, gif, false, out bd, out fd));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
			using (var image = Image.FromFile(gif))
				Assert.Equal(10, image.GetFrameCount(FrameDimension.Time));
			byte[] bytes = File.ReadAllBytes(gif);
			// Finds the first GIF graphic control extension, which begins with the bytes 0x21
			// 0xF9. In that block the delay, in hundredths of a second, starts four bytes on, so
			// 100 ms must read as 10.
			int control = Enumerable.Range(0, bytes.Length - 1).First(i => bytes[i] == 0x21 && bytes[i + 1] == 0xF9);
			Assert.Equal(10, bytes[control + 4]);
		}

		[Fact]
		public void ANonDicomFileIsNotConvertedAndLeavesNoOutput()
		{
			string text = Path.Combine(dir, "note.dcm"), avi = Path.Combine(dir, "note.avi");
			File.WriteAllText(text, "not DICOM");
			PelvoNo.ConvertCineRet ret = new CineTools().CreateAVIFromDicomFile(text, avi, false, false, false);
			Assert.False(ret.Success);
			Assert.NotEmpty(ret.Log);
			Assert.False(File.Exists(avi));
		}

		[Fact]
		public void AviBecomesWebMThroughTheFfmpegBesideTheProgram()
		{
			string avi = Path.Combine(dir, "cine.avi"), webm = Path.Combine(dir, "cine.webm");
			Assert.True(new CineTools().CreateAVIFromDicomFile(Cine(), avi, false, false, false).Success);
			var foDicom = new CineToolsFoDICOM { m_StartupPath = dir };
			Assert.EndsWith("ffmpeg.exe not found !", foDicom.ConvertAVItoWebM(avi, webm));
			// A symbolic link named ffmpeg.exe, pointing to /usr/bin/ffmpeg, lets the same call
			// find a runnable ffmpeg. This step needs ln and that ffmpeg, so it only works on a
			// Unix-like system.
			Process.Start("ln", "-s /usr/bin/ffmpeg " + Path.Combine(dir, "ffmpeg.exe")).WaitForExit();
			Assert.Equal(string.Empty, foDicom.ConvertAVItoWebM(avi, webm, "1M"));
			using (var reader = new VideoFileReader())
			{
				reader.Open(webm);
				Assert.Equal((64, 48), (reader.Width, reader.Height));
			}
		}

		[Fact]
		public void ReportDemographicsGoToTheSpreadsheetRowsOfTheConfiguration()
		{
			string sr = Dicom("sr.dcm", 1, 1, 1, 1, (f, y, x, s) => 0, ds =>
			{
				ds.AddOrUpdate(DicomTag.SOPClassUID, "1.2.840.10008.5.1.4.1.1.88.11");
				ds.AddOrUpdate(new DicomTag(0x0010, 0x0010), "DOE^JANE");
				ds.AddOrUpdate(new DicomTag(0x0010, 0x0020), "P1");
				ds.AddOrUpdate(new DicomTag(0x0010, 0x0040), "F");
			});
			var report = new DICOMSR();
			Assert.True(report.LoadDICOMFile(sr));
			report.GetDICOMDemographics(DICOMSR.SRFlatFileFormat.Momentum, out var lines);
			Assert.Contains("PatientName=\"DOE JANE\"", lines);
			Assert.Contains("Gender=Female", lines);
			report.GetDICOMDemographics(DICOMSR.SRFlatFileFormat.GE, out var geLines);
			Assert.Contains("Patient_Name\"DOE^JANE", geLines);
			Assert.Contains("Patient_ID\"P1", geLines);
			string xlsx = Path.Combine(dir, "sr.xlsx");
			// With the entries numbered 40 and 41, the asserts below expect rows 32 and 33. Column
			// A holds the text after the colon and column B the value taken from lines.
			report.LoadExcelConfig(new[] { "PatientName\\40:Name", "Gender\\41:Sex" });
			report.ExportToExcel(xlsx, lines);
			using (var package = new OfficeOpenXml.ExcelPackage(new FileInfo(xlsx)))
			{
				var sheet = package.Workbook.Worksheets["Demographics"];
				Assert.Equal(("Name", "\"DOE JANE\"", "Sex", "Female"), (sheet.Cells["A32"].Text, sheet.Cells["B32"].Text, sheet.Cells["A33"].Text, sheet.Cells["B33"].Text));
			}
		}
	}
}
