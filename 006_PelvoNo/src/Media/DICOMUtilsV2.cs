using System;
using System.Drawing;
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
            DicomDataset dataset = ToDicomDataset(data);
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
        /// MediaUtilsFoDICOM.IsReportWorksheetImage on the same data.
        /// </summary>
        public static bool IsReportWorksheetImage(DICOMData dd, Image im, bool bPhilipsAffiniti = false, bool bSamsungMedison = false, bool bSamsungMedisonAccuvix = false)
        {
            return MediaUtilsFoDICOM.IsReportWorksheetImage(dd == null ? null : new DicomFile(ToDicomDataset(dd)), im, bPhilipsAffiniti, bSamsungMedison, bSamsungMedisonAccuvix);
        }

        /// <summary>
        /// The data set of the elements (the file meta group left out); a sequence is copied as
        /// present but without its items.
        /// </summary>
        private static DicomDataset ToDicomDataset(DICOMData data)
        {
            var dataset = new DicomDataset();
            foreach (DICOMElement element in data.Elements.Values)
            {
                var tag = new DicomTag(element.Group, element.Elem);
                if (element.VR == "SQ")
                {
                    dataset.Add(new DicomSequence(tag, new DicomDataset[0]));
                }
                else if (element.Group != 0x0002)
                {
                    dataset.Add(new Dicom.DicomElement(tag, element.VR, new MemoryByteBuffer(element.Data)));
                }
            }
            return dataset;
        }
    }
}
