using System;
using System.Drawing;
using System.Text;
using Dicom;
using Dicom.Imaging;
using Dicom.IO.Buffer;
using DICOMSharp.Data;
using DICOMSharp.Data.Elements;

namespace PelvoNo.Media
{
    /// <summary>
    /// DICOMSharp data rendered and inspected through the fo-dicom code: its elements are copied
    /// into a fo-dicom dataset, which renders the frame.
    /// </summary>
    public static class DICOMUtilsV2
    {
        /// <summary>
        /// The frame as a bitmap; BGRFlip swaps the red and blue of a colour image. bMonochromeOnly
        /// refuses colour images (null).
        /// </summary>
        public static Bitmap RenderDicomImage(DICOMData data, int iFrame, bool BGRFlip, bool bMonochromeOnly)
        {
            var dataset = new DicomDataset();
            foreach (DICOMElement element in data.Elements.Values)
            {
                if (element.VR != "SQ" && element.Group != 0x0002)
                {
                    dataset.Add(new Dicom.DicomElement(new DicomTag(element.Group, element.Elem), element.VR, new MemoryByteBuffer(element.Data)));
                }
            }
            var image = new DicomImage(dataset, iFrame);
            bool bColour = DicomPixelData.Create(dataset).SamplesPerPixel > 1;
            if (bMonochromeOnly && bColour)
            {
                return null;
            }
            Bitmap bmp = image.RenderImage(iFrame).As<Bitmap>();
            if (BGRFlip && bColour)
            {
                for (int y = 0; y < bmp.Height; y++)
                {
                    for (int x = 0; x < bmp.Width; x++)
                    {
                        Color c = bmp.GetPixel(x, y);
                        bmp.SetPixel(x, y, Color.FromArgb(c.A, c.B, c.G, c.R));
                    }
                }
            }
            return bmp;
        }

        /// <summary>
        /// The DICOMSharp form of MediaUtilsFoDICOM.IsReportWorksheetImage, rule for rule.
        /// </summary>
        public static bool IsReportWorksheetImage(DICOMData dd, Image im, bool bPhilipsAffiniti = false, bool bSamsungMedison = false, bool bSamsungMedisonAccuvix = false)
        {
            DICOMElement comments;
            if (dd != null && dd.Elements.TryGetValue(0x00204000, out comments) && Encoding.UTF8.GetString(comments.Data).IndexOf("REPORT -", StringComparison.Ordinal) >= 0)
            {
                return true;
            }
            bool foundUsUS = dd != null && dd.Elements.ContainsKey(0x00186011);
            int w = 0, h = 0;
            if ((bPhilipsAffiniti | bSamsungMedison | bSamsungMedisonAccuvix) && im != null)
            {
                w = im.Width;
                h = im.Height;
            }
            return (bSamsungMedisonAccuvix && !foundUsUS)
                || (bSamsungMedison && !foundUsUS && (h > 200) && (w > 400))
                || (bPhilipsAffiniti && (w == 1024));
        }
    }
}
