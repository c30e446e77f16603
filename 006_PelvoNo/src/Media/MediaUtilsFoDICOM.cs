/*
 * Gives the same make, model and version checks as the DICOMSharp helpers, using fo-dicom's
 * DicomFile and DicomImage, plus rendering and report-page detection. Strings come from
 * Dataset.TryGetSingleValue, so fo-dicom does the decoding, and a failed read is treated like a
 * missing tag. IsReportWorksheetImage first checks the image comments, then falls back to
 * flag-selected rules based on image size and whether the ultrasound region sequence is present.
 * Rendering and detection methods return null or false instead of throwing.
 */
using System;
using System.Linq;
using PelvoNo.Logging;

namespace PelvoNo.Media
{
    public static class MediaUtilsFoDICOM
    {
        /// <summary>
        /// A null file is the only case that returns a value other than NotBlacklisted.
        /// </summary>
        public static BlacklistedDicom IsBlacklistedDicom(Dicom.DicomFile df)
        {
            BlacklistedDicom bl = BlacklistedDicom.NotBlacklisted;
            if (df == null)
            {
                return BlacklistedDicom.DicomFileIsNull;
            }

            return bl;
        }

        /// <summary>
        /// A null file is the only case that returns a value other than NoFallbackNeeded.
        /// </summary>
        public static FallbackDicom IsFallbackDicom(Dicom.DicomFile df)
        {
            FallbackDicom fb = FallbackDicom.NoFallbackNeeded;
            if (df == null)
            {
                return FallbackDicom.DicomFileIsNull;
            }

            return fb;
        }

        /// <summary>
        /// Delegates to IsSpecifiedMakeModelRev, so absent or unreadable tags still count as a
        /// match.
        /// </summary>
        public static bool IsSonoScapeP40R354(Dicom.DicomFile df)
        {
            return IsSpecifiedMakeModelRev(df, "SonoScape", "P40", "R3.54");
        }

        public static bool IsSonoScapePADR100(Dicom.DicomFile df)
        {
            return IsSpecifiedMakeModelRev(df, "SonoScape", "PA-DR100", "V01.011");
        }

        public static void GetMakeModelVersion(Dicom.DicomFile dicomData, out string strMfg, out string strModel, out string strVersion)
        {
            strMfg = String.Empty;
            if (dicomData?.Dataset != null && dicomData.Dataset.Contains(Dicom.DicomTag.Manufacturer))
            {
                // If TryGetSingleValue fails, the out value can be null; the coalesce below turns
                // it back into an empty string.
                if (dicomData.Dataset.TryGetSingleValue(Dicom.DicomTag.Manufacturer, out strMfg))
                {
                    if (strMfg.IndexOf((char)0) >= 0)
                    {
                        strMfg = strMfg.Replace((char)0, (char)0x20);
                    }
                }

                strMfg = strMfg ?? String.Empty;
            }

            strModel = String.Empty;
            if (dicomData?.Dataset != null && dicomData.Dataset.Contains(Dicom.DicomTag.ManufacturerModelName))
            {
                if (dicomData.Dataset.TryGetSingleValue(Dicom.DicomTag.ManufacturerModelName, out strModel))
                {
                    if (strModel.IndexOf((char)0) >= 0)
                    {
                        strModel = strModel.Replace((char)0, (char)0x20);
                    }
                }

                strModel = strModel ?? String.Empty;
            }

            strVersion = string.Empty;
            if (dicomData?.Dataset != null && dicomData.Dataset.Contains(Dicom.DicomTag.SoftwareVersions))
            {
                if (dicomData.Dataset.TryGetSingleValue(Dicom.DicomTag.SoftwareVersions, out strVersion))
                {
                    // As in the DICOMSharp version, text after the first ASCII file-separator
                    // character (28) is dropped, and NULs become spaces.
                    int i = strVersion.IndexOf((char)28);
                    if (i >= 0)
                    {
                        strVersion = strVersion.Substring(0, i);
                    }

                    i = strVersion.IndexOf((char)0);
                    if (i >= 0)
                    {
                        strVersion = strVersion.Replace((char)0, (char)0x20);
                    }
                }
            }

            // This also catches a null left by a failed read, so the version is never null or
            // empty.
            if (string.IsNullOrEmpty(strVersion))
            {
                strVersion = "NA";
            }
        }

        /// <summary>
        /// Each of the three checks stays true unless its tag exists and reads as a single value,
        /// so a null file or missing dataset returns true.
        /// </summary>
        public static bool IsSpecifiedMakeModelRev(Dicom.DicomFile df, string Mfg, string Model, string Rev)
        {
            bool isSpecified = true;
            bool isMatch = false;
            if (df?.Dataset != null && df.Dataset.Contains(Dicom.DicomTag.Manufacturer))
            {
                string Mfg1;
                if (df.Dataset.TryGetSingleValue(Dicom.DicomTag.Manufacturer, out Mfg1))
                {
                    isSpecified = (Mfg1.CompareTo(Mfg) == 0);
                }
            }

            isMatch = true;
            if (df?.Dataset != null && df.Dataset.Contains(Dicom.DicomTag.ManufacturerModelName))
            {
                string Model1;
                if (df.Dataset.TryGetSingleValue(Dicom.DicomTag.ManufacturerModelName, out Model1))
                {
                    isMatch = (Model1.CompareTo(Model) == 0);
                }
            }

            bool isRev = true;
            if (df?.Dataset != null && df.Dataset.Contains(Dicom.DicomTag.SoftwareVersions))
            {
                string dataRev;
                if (df.Dataset.TryGetSingleValue(Dicom.DicomTag.SoftwareVersions, out dataRev))
                {
                    isRev = (dataRev.CompareTo(Rev) == 0);
                }
            }

            return (isSpecified && isMatch && isRev);
        }

        public static System.Drawing.Bitmap RenderDicomImage(string dicomFile, int iFrame = 0)
        {
            System.Drawing.Bitmap bmp = null;
            try
            {
                Dicom.Imaging.DicomImage di = null;

                // The frame index is passed both to the constructor and to RenderImage.
                di = new Dicom.Imaging.DicomImage(dicomFile, iFrame);

                // Any failure in loading the file or rendering the frame is logged, and null is
                // returned.
                bmp = di.RenderImage(iFrame).As<System.Drawing.Bitmap>();
            }
            catch (Exception ex)
            {
                Common.Log(String.Empty, "RenderDicomImage() Failed - Error: " + ex);
            }

            return bmp;
        }

        /// <summary>
        /// Reuses an already loaded DicomImage; a null image or a bad frame index ends in the catch
        /// and returns null.
        /// </summary>
        public static System.Drawing.Bitmap RenderDicomImage(Dicom.Imaging.DicomImage di, int iFrame = 0)
        {
            System.Drawing.Bitmap bmp = null;
            try
            {
                bmp = di.RenderImage(iFrame).As<System.Drawing.Bitmap>();
            }
            catch (Exception ex)
            {
                Common.Log(String.Empty, "RenderDicomImage() Failed - Error: " + ex);
            }

            return bmp;
        }

        /// <summary>
        /// Returns true if the image comments contain "REPORT -". Otherwise, the three flags choose
        /// which size or region rules can mark the image as a report page.
        /// </summary>
        public static bool IsReportWorksheetImage(Dicom.DicomFile df,
                                                  System.Drawing.Image im,
                                                  bool bPhilipsAffiniti = false,
                                                  bool bSamsungMedison = false,
                                                  bool bSamsungMedisonAccuvix = false)
        {
            bool isReport = false;
            string strCs = String.Empty;
            // A comment value that cannot be read as a single string is treated as empty, so only
            // the later rules can apply.
            if (df?.Dataset != null && df.Dataset.Contains(Dicom.DicomTag.ImageComments))
            {
                if (!df.Dataset.TryGetSingleValue(Dicom.DicomTag.ImageComments, out strCs))
                {
                    strCs = String.Empty;
                }
            }

            if (!String.IsNullOrEmpty(strCs))
            {
                isReport = (strCs.IndexOf("REPORT -") >= 0);
            }

            if (isReport)
            {
                return true;
            }

            // Notes whether the dataset has a sequence of ultrasound regions; a null file or
            // dataset counts as having none.
            bool foundUsUS = df?.Dataset != null && df.Dataset.Contains(Dicom.DicomTag.SequenceOfUltrasoundRegions);
            int w = 0, h = 0;
            // Width and height are read only when a flag is set and an image is given; otherwise
            // they stay 0 and every size test fails.
            if (bPhilipsAffiniti | bSamsungMedison | bSamsungMedisonAccuvix)
            {
                if (im != null)
                {
                    w = im.Width;
                    h = im.Height;
                }
            }

            // With the second flag, an 800x600 image without region data passes (600 > 200, 800 >
            // 400). The first flag needs a width of exactly 1024, and the third needs only the
            // missing region sequence.
            if ((bSamsungMedisonAccuvix && !foundUsUS)
                || (bSamsungMedison && !foundUsUS && (h > 200) && (w > 400))
                || (bPhilipsAffiniti && (w == 1024)))
            {
                isReport = true;
            }

            return isReport;
        }
    }
}
