/*
 * Gives one static entry point for DICOM checks and rendering, then a set of GDI+ image and video
 * helpers. The DICOM overloads choose the fo-dicom helper (DicomFile, DicomImage, path string) or
 * the DICOMSharp helper (DICOMData) by argument type. The fo-dicom render path runs the blacklist
 * and fallback checks first and reads the shared Globals.strLastErrorMessage after rendering.
 * Saving, multipage TIFF and JPEG-to-stream code all take quality from GetEncoderQuality and find
 * codecs through GetEncoderInfo. CreateStitchedBitmap may replace entries of the caller's array,
 * which ExportStitched and the multipage TIFF writers also take by ref.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Dicom;
using Dicom.Imaging;
using PelvoNo.Constants;
using System.Linq;
using DICOMSharp.Data;

namespace PelvoNo.Media
{
    /// <summary>
    /// Every member is static; the DICOM members pass straight through to MediaUtilsFoDICOM,
    /// MediaUtilsDICOMSharp or DICOMUtilsV2, chosen by which DICOM object type the caller holds.
    /// </summary>
    public static class MediaUtils
    {
        public static BlacklistedDicom IsBlacklistedDicom(DicomFile df)
        {
            return MediaUtilsFoDICOM.IsBlacklistedDicom(df);
        }

        public static BlacklistedDicom IsBlacklistedDicom(DICOMSharp.Data.DICOMData dd)
        {
            return MediaUtilsDICOMSharp.IsBlacklistedDicom(dd);
        }

        public static FallbackDicom IsFallbackDicom(DicomFile df)
        {
            return MediaUtilsFoDICOM.IsFallbackDicom(df);
        }

        public static bool IsSonoScapeP40R354(DicomFile df)
        {
            return MediaUtilsFoDICOM.IsSonoScapeP40R354(df);
        }

        public static bool IsSonoScapeP40R354(DICOMData dd)
        {
            return MediaUtilsDICOMSharp.IsSonoScapeP40R354(dd);
        }


        /// <summary>
        /// DICOMSharp render path: only the blacklist check runs before rendering, and a
        /// blacklisted dataset yields null with the reason in bd.
        /// </summary>
        public static Bitmap RenderDicomImage(DICOMSharp.Data.DICOMData data, out BlacklistedDicom bd, int iFrame = 0, bool BGRFlip = false)
        {
            bd = IsBlacklistedDicom(data);

            if (bd != BlacklistedDicom.NotBlacklisted)
            {
                return null;
            }

            return MediaUtilsDICOMSharp.RenderDicomImage(data, iFrame, BGRFlip);
        }
        /// <summary>
        /// Opens the file with ReadLargeOnDemand, so large elements such as pixel data are read
        /// from disk when accessed rather than at open, then takes the checked DicomFile path
        /// below.
        /// </summary>
        public static Bitmap RenderDicomImage(string dicomFile, out BlacklistedDicom bd, out FallbackDicom fd, int iFrame = 0)
        {
            return RenderDicomImage(DicomFile.Open(dicomFile, FileReadOption.ReadLargeOnDemand), out bd, out fd, iFrame);
        }

        public static Bitmap RenderDicomImage(DicomFile df, out BlacklistedDicom bd, out FallbackDicom fd, int iFrame = 0)
        {
            // Both checks run before either result is tested, so both out values are always
            // assigned, even when the blacklist alone rejects the file.
            bd = IsBlacklistedDicom(df);
            fd = IsFallbackDicom(df);

            if (bd != BlacklistedDicom.NotBlacklisted)
            {
                return null;
            }

            // A file that needs a fallback is not rendered here; the caller reads fd and picks
            // another renderer.
            if (fd != FallbackDicom.NoFallbackNeeded)
            {
                return null;
            }

            // Only the dataset goes to the fo-dicom renderer; the file meta information is not
            // part of the DicomImage.
            Bitmap retVal = MediaUtilsFoDICOM.RenderDicomImage(new DicomImage(df.Dataset), iFrame);

            // A null image alone says nothing about the cause, so the shared last error text is
            // searched; when it mentions an Agfa CR system, fd becomes AgfaCR so the caller can
            // retry by the fallback route even though the pre-check found no fallback.
            if (retVal is null && Globals.strLastErrorMessage.Contains("Agfa CR system"))
            {
                fd = FallbackDicom.AgfaCR;
            }

            return retVal;
        }

        /// <summary>
        /// The Direct overloads skip the blacklist and fallback checks and render whatever they are
        /// given.
        /// </summary>
        public static Bitmap RenderDicomImageDirect(DICOMSharp.Data.DICOMData data, int iFrame = 0, bool BGRFlip = false)
        {
            return MediaUtilsDICOMSharp.RenderDicomImage(data, iFrame, BGRFlip);

        }
        public static Bitmap RenderDicomImageDirect(string dicomFile, int iFrame = 0)
        {
            return MediaUtilsFoDICOM.RenderDicomImage(dicomFile, iFrame);
        }

        public static Bitmap RenderDicomImageDirect(DicomImage di, int iFrame = 0)
        {
            return MediaUtilsFoDICOM.RenderDicomImage(di, iFrame);
        }

        /// <summary>
        /// The DICOMSharp overload goes to DICOMUtilsV2 rather than MediaUtilsDICOMSharp; the flags
        /// pass through unchanged.
        /// </summary>
        public static bool IsReportWorksheetImage(DICOMSharp.Data.DICOMData dd, Image im, bool bPhilipsAffiniti = false, bool bSamsungMedison = false, bool bSamsungMedisonAccuvix = false)
        {
            return DICOMUtilsV2.IsReportWorksheetImage(dd, im, bPhilipsAffiniti, bSamsungMedison, bSamsungMedisonAccuvix);
        }

        public static bool IsReportWorksheetImage(DicomFile df, Image im, bool bPhilipsAffiniti = false, bool bSamsungMedison = false, bool bSamsungMedisonAccuvix = false)
        {
            return MediaUtilsFoDICOM.IsReportWorksheetImage(df, im, bPhilipsAffiniti, bSamsungMedison, bSamsungMedisonAccuvix);
        }

        public static void GetMakeModelVersion(DICOMSharp.Data.DICOMData dicomData, out string strMfg, out string strModel, out string strVersion)
        {
            MediaUtilsDICOMSharp.GetMakeModelVersion(dicomData, out strMfg, out strModel, out strVersion);
        }

        public static void GetMakeModelVersion(DicomFile df, out string strMfg, out string strModel, out string strVersion)
        {
            MediaUtilsFoDICOM.GetMakeModelVersion(df, out strMfg, out strModel, out strVersion);
        }

        /// <summary>
        /// Maps a compression level to a GDI+ Encoder.Quality value, where a higher level means
        /// lower quality.
        /// </summary>
        public static long GetEncoderQuality(int iCompressionLevel)
        {
            double dFinalQuality;
            long retVal;
            // Levels 0 and 1 are fixed at 100 and 90; every other level uses the formula below.
            if (iCompressionLevel == 0)
            {
                dFinalQuality = 100.0;
            }
            else if (iCompressionLevel == 1)
            {
                dFinalQuality = 90.0;
            }
            else
            {
                // Level 2 gives (97 - 6) / 5 = 18.2, level 5 gives 82 / 5 = 16.4, and level 10
                // gives 67 / 5 = 13.4, so from level 2 on quality drops far below the 90 of level
                // 1.
                dFinalQuality = (97.0 - (iCompressionLevel * 3.0)) / 5.0;
            }
            // An exact 0.0 is raised to 1; any other value is rounded by Convert.ToInt64, which
            // rounds to nearest with halves to even, so 18.2 becomes 18.
            if (dFinalQuality == 0.0)
            {
                retVal = 1;
            }
            else
            {
                retVal = Convert.ToInt64(dFinalQuality);
            }
            return retVal;
        }

        /// <summary>
        /// Throws on a null bitmap or an empty path; otherwise writes the file with a quality
        /// setting when a codec is known for the format.
        /// </summary>
        public static void SaveBitmapToFile(Bitmap inputBitmap, string strOutputFile, ImageFormat outputFormat, int iCompressionLevel)
        {
            if (inputBitmap == null)
            {
                throw new Exception("Input Bitmap must not be null!");
            }
            if (String.IsNullOrEmpty(strOutputFile))
            {
                throw new Exception("Output File must not be null!");
            }
            ImageCodecInfo outputCodecInfo;
            // A codec is found only for Jpeg, Png and Tiff; every other format goes to the plain
            // save in the else branch.
            outputCodecInfo = GetEncoderInfo(outputFormat);
            if (outputCodecInfo != null)
            {
                try
                {
                    EncoderParameters encoderParameters = new EncoderParameters(1);
                    EncoderParameter qualityParameter = new EncoderParameter(Encoder.Quality, GetEncoderQuality(iCompressionLevel));
                    encoderParameters.Param[0] = qualityParameter;
                    inputBitmap.Save(strOutputFile, outputCodecInfo, encoderParameters);
                }
                catch
                {
                    // Any failure of the parameterised save, such as a codec that rejects the
                    // quality parameter, is retried once with default encoder settings; an
                    // exception from this retry reaches the caller.
                    inputBitmap.Save(strOutputFile, outputFormat);
                }
            }
            else
            {
                inputBitmap.Save(strOutputFile, outputFormat);
            }
        }

        /// <summary>
        /// Same as SaveBitmapToFile but to a stream; here a failed parameterised save is not
        /// retried, and the stream is neither rewound nor closed.
        /// </summary>
        public static void SaveBitmapToStream(Bitmap inputBitmap, Stream outputStream, ImageFormat outputFormat, int iCompressionLevel)
        {
            if (inputBitmap == null)
            {
                throw new Exception("Input Bitmap must not be null!");
            }
            if (outputStream == null)
            {
                throw new Exception("Input Stream must not be null!");
            }
            EncoderParameters encoderParameters;
            EncoderParameter qualityParameter;
            ImageCodecInfo outputCodecInfo;
            outputCodecInfo = GetEncoderInfo(outputFormat);
            if (outputCodecInfo != null)
            {
                encoderParameters = new EncoderParameters(1);
                qualityParameter = new EncoderParameter(Encoder.Quality, GetEncoderQuality(iCompressionLevel));
                encoderParameters.Param[0] = qualityParameter;
                inputBitmap.Save(outputStream, outputCodecInfo, encoderParameters);
            }
            else
            {
                inputBitmap.Save(outputStream, outputFormat);
            }
        }

        /// <summary>
        /// Writes one TIFF whose first pages are the report images in list order, followed by every
        /// other non-null bitmap in array order. Errors are caught and logged, and the method then
        /// returns false.
        /// </summary>
        public static bool CreateMultiPageTiff(ref Bitmap[] inputBitmaps, string outputFile, int iCompressionLevel, EncoderValue compressionType, List<int> reportImageIndexes, int iMaxFileSize = 0)
        {
            bool retVal = true;
            try
            {
                // The scan stops at the first non-null entry, so at least one entry must be
                // non-null; the index found is the default first page and the lower bound of the
                // later page loop.
                int iImageCount = inputBitmaps.Count();
                int iFirstNonNullImage = -1;
                int j = 0;
                while (iFirstNonNullImage == -1)
                {
                    if (inputBitmaps[j] != null)
                    {
                        iFirstNonNullImage = j;
                    }
                    j += 1;
                }
                Encoder saveFlagEncoder = Encoder.SaveFlag;
                ImageCodecInfo tiffCodecInfo = ImageCodecInfo.GetImageEncoders().First(codec => codec.MimeType == "image/tiff");
                EncoderParameters saveTiffParams;
                // The parameter array is sized for what is filled in below: LZW needs the save
                // flag and compression, CCITT4 also takes a quality value, and CompressionNone
                // uses only the save flag.
                if (compressionType == EncoderValue.CompressionLZW)
                {
                    saveTiffParams = new EncoderParameters(2);
                }
                else if (compressionType == EncoderValue.CompressionCCITT4)
                {
                    saveTiffParams = new EncoderParameters(3);
                }
                else
                {
                    saveTiffParams = new EncoderParameters(1);
                }
                // GDI+ multipage TIFF needs this order: Save with MultiFrame for page one, SaveAdd
                // with FrameDimensionPage for each further page, then SaveAdd with Flush to finish
                // the file.
                saveTiffParams.Param[0] = new EncoderParameter(saveFlagEncoder, (long)EncoderValue.MultiFrame);
                if (compressionType != EncoderValue.CompressionNone)
                {
                    saveTiffParams.Param[1] = new EncoderParameter(Encoder.Compression, (int)compressionType);
                    if (compressionType != EncoderValue.CompressionLZW)
                    {
                        saveTiffParams.Param[2] = new EncoderParameter(Encoder.Quality, GetEncoderQuality(iCompressionLevel));
                    }
                }
                int iFirstReportImage;
                // With report images the first listed one becomes page one; without them the first
                // non-null bitmap does.
                if (reportImageIndexes.Any())
                {
                    iFirstReportImage = reportImageIndexes[0];
                }
                else
                {
                    iFirstReportImage = iFirstNonNullImage;
                }
                Bitmap img = inputBitmaps[iFirstReportImage];
                // img stays the target of every later SaveAdd; all pages are added through this
                // first bitmap.
                img.Save(outputFile, tiffCodecInfo, saveTiffParams);
                saveTiffParams.Param[0] = new EncoderParameter(saveFlagEncoder, (long)EncoderValue.FrameDimensionPage);
                Bitmap toAdd;
                // Entry 0 of the list was written as page one, so the loop starts at list position
                // 1. With list {4, 2}, image 4 is page one and image 2 is page two.
                if (reportImageIndexes.Count() > 1)
                {
                    for (int i = 1; i < reportImageIndexes.Count(); i++)
                    {
                        int iFrameToSave = reportImageIndexes[i];
                        toAdd = inputBitmaps[iFrameToSave];
                        img.SaveAdd(toAdd, saveTiffParams);
                    }
                }
                int iStartFrame;
                // With report images, the first non-null bitmap may not have been written yet, so
                // the scan starts at it; without them it was page one and is skipped. Report
                // indexes are excluded in the loop below so none is written twice.
                if (reportImageIndexes.Any())
                {
                    iStartFrame = iFirstNonNullImage;
                }
                else
                {
                    iStartFrame = iFirstNonNullImage + 1;
                }
                for (int i = iStartFrame; i < iImageCount; i += 1)
                {
                    if ((inputBitmaps[i] != null) && (!reportImageIndexes.Contains(i)))
                    {
                        toAdd = inputBitmaps[i];
                        img.SaveAdd(toAdd, saveTiffParams);
                    }
                }
                // The final Flush call closes the multipage file; the output is not complete until
                // it returns.
                saveTiffParams.Param[0] = new EncoderParameter(saveFlagEncoder, (long)EncoderValue.Flush);
                img.SaveAdd(saveTiffParams);
            }
            catch (Exception ex)
            {
                retVal = false;
                Logging.Common.Log(string.Empty, "MediaUtils.cs::CreateMultiPageTiff exception occurred, message: " + ex);
            }
            return retVal;
        }

        /// <summary>
        /// Stream version of CreateMultiPageTiff with the same page order and the same parameter
        /// setup. The stream is left open at its current position, and errors are logged and give
        /// false.
        /// </summary>
        public static bool CreateMultiPageTiffToStream(ref Bitmap[] inputBitmaps, Stream outputStream, int iCompressionLevel, EncoderValue compressionType, List<int> reportImageIndexes, int iMaxFileSize = 0)
        {
            bool retVal = true;
            try
            {
                int iImageCount = inputBitmaps.Count();
                int iFirstNonNullImage = -1;
                int j = 0;
                while (iFirstNonNullImage == -1)
                {
                    if (inputBitmaps[j] != null)
                    {
                        iFirstNonNullImage = j;
                    }
                    j += 1;
                }
                Encoder saveFlagEncoder = Encoder.SaveFlag;
                ImageCodecInfo tiffCodecInfo = ImageCodecInfo.GetImageEncoders().First(codec => codec.MimeType == "image/tiff");
                EncoderParameters saveTiffParams;
                if (compressionType == EncoderValue.CompressionLZW)
                {
                    saveTiffParams = new EncoderParameters(2);
                }
                else if (compressionType == EncoderValue.CompressionCCITT4)
                {
                    saveTiffParams = new EncoderParameters(3);
                }
                else
                {
                    saveTiffParams = new EncoderParameters(1);
                }
                saveTiffParams.Param[0] = new EncoderParameter(saveFlagEncoder, (long)EncoderValue.MultiFrame);
                if (compressionType != EncoderValue.CompressionNone)
                {
                    saveTiffParams.Param[1] = new EncoderParameter(Encoder.Compression, (int)compressionType);
                    if (compressionType != EncoderValue.CompressionLZW)
                    {
                        saveTiffParams.Param[2] = new EncoderParameter(Encoder.Quality, GetEncoderQuality(iCompressionLevel));
                    }
                }
                int iFirstReportImage;
                if (reportImageIndexes.Any())
                {
                    iFirstReportImage = reportImageIndexes[0];
                }
                else
                {
                    iFirstReportImage = iFirstNonNullImage;
                }
                Bitmap img = inputBitmaps[iFirstReportImage];
                img.Save(outputStream, tiffCodecInfo, saveTiffParams);
                saveTiffParams.Param[0] = new EncoderParameter(saveFlagEncoder, (long)EncoderValue.FrameDimensionPage);
                Bitmap toAdd;
                if (reportImageIndexes.Count() > 1)
                {
                    for (int i = 1; i < reportImageIndexes.Count(); i++)
                    {
                        int iFrameToSave = reportImageIndexes[i];
                        toAdd = inputBitmaps[iFrameToSave];
                        img.SaveAdd(toAdd, saveTiffParams);
                    }
                }
                int iStartFrame;
                if (reportImageIndexes.Any())
                {
                    iStartFrame = iFirstNonNullImage;
                }
                else
                {
                    iStartFrame = iFirstNonNullImage + 1;
                }
                for (int i = iStartFrame; i < iImageCount; i += 1)
                {
                    if (inputBitmaps[i] != null)
                    {
                        if (!reportImageIndexes.Contains(i))
                        {
                            toAdd = inputBitmaps[i];
                            img.SaveAdd(toAdd, saveTiffParams);
                        }
                    }
                }
                saveTiffParams.Param[0] = new EncoderParameter(saveFlagEncoder, (long)EncoderValue.Flush);
                img.SaveAdd(saveTiffParams);
            }
            catch (Exception ex)
            {
                retVal = false;
                Logging.Common.Log(string.Empty, "MediaUtils.cs::CreateMultiPageTiff exception occurred, message: " + ex);
            }
            return retVal;
        }

        /// <summary>
        /// Linear search of the installed GDI+ encoders by exact MIME type; returns the first
        /// match, or null when the type is empty or not found.
        /// </summary>
        private static ImageCodecInfo GetEncoderInfo(String mimeType)
        {
            if (String.IsNullOrEmpty(mimeType))
            {
                return null;
            }

            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            if (encoders == null)
            {
                return null;
            }

            for (int j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                {
                    return encoders[j];
                }
            }
            return null;
        }

        /// <summary>
        /// Only these three formats get a codec, because they are the ones whose save calls here
        /// take a quality parameter; for any other format the null result sends callers to the
        /// plain Save overload.
        /// </summary>
        private static ImageCodecInfo GetEncoderInfo(ImageFormat format)
        {
            string mimeTypeStr;
            if (format == ImageFormat.Jpeg)
            {
                mimeTypeStr = "image/jpeg";
            }
            else if (format == ImageFormat.Png)
            {
                mimeTypeStr = "image/png";
            }
            else if (format == ImageFormat.Tiff)
            {
                mimeTypeStr = "image/tiff";
            }
            else
            {
                return null;
            }
            return GetEncoderInfo(mimeTypeStr);
        }

        /// <summary>
        /// Returns a new bitmap of the requested size in destFormat. With bPreserveAspectRatio the
        /// image is scaled to fit inside size; without it the image is stretched to exactly size.
        /// </summary>
        public static Bitmap ResizeImageGdi(Image image, Size size, bool bPreserveAspectRatio = true, System.Drawing.Imaging.PixelFormat destFormat = System.Drawing.Imaging.PixelFormat.Format24bppRgb)
        {
            int iOriginalWidth = image.Width;
            int iOriginalHeight = image.Height;
            int iOffsetAmountX = 0;
            int iOffsetAmountY = 0;
            int iDestOffsetXAmount = 0;
            int iDestOffsetYAmount = 0;
            // Each ratio is the target edge over the source edge; when the aspect ratio is not
            // kept they are unused and stay 1.0.
            double dWidthRatio = bPreserveAspectRatio ? ((double)size.Width / (double)iOriginalWidth) : 1.0;
            double dHeightRatio = bPreserveAspectRatio ? ((double)size.Height / (double)iOriginalHeight) : 1.0;
            double ratio;
            int iWidth = 0;
            int iHeight = 0;
            if (bPreserveAspectRatio)
            {
                // The smaller ratio wins, so both edges fit the box. 800x600 into 400x400 gives
                // ratios 0.5 and 0.667, picks 0.5, and yields 400x300. A ratio above 1 enlarges
                // the image.
                if (dHeightRatio < dWidthRatio)
                {
                    ratio = dHeightRatio;
                }
                else
                {
                    ratio = dWidthRatio;
                }
                // Casting to int truncates, so 333.9 pixels becomes 333.
                iWidth = (int)(iOriginalWidth * ratio);
                iHeight = (int)(iOriginalHeight * ratio);
            }
            else
            {
                iWidth = size.Width;
                iHeight = size.Height;
            }
            // When both sizes come out zero, the input is returned as it is, cast to Bitmap,
            // instead of a new bitmap; the caller then holds its own image and must not dispose it
            // as a copy.
            if (iWidth == 0 && iHeight == 0)
            {
                return (Bitmap)image;
            }
            // The offsets are all zero, so the scaled image fills the new bitmap from the top-left
            // corner without any padding or cropping.
            Bitmap retVal = new Bitmap(iWidth, iHeight, destFormat);

            using (var g = System.Drawing.Graphics.FromImage(retVal))
            {
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;

                // Both branches draw the whole source rectangle into the whole target rectangle;
                // the aspect ratio is decided only by the iWidth and iHeight worked out above.
                if (bPreserveAspectRatio)
                {
                    g.DrawImage(image, new Rectangle(iDestOffsetXAmount, iDestOffsetYAmount, iWidth, iHeight), new Rectangle(iOffsetAmountX, iOffsetAmountY, iOriginalWidth, iOriginalHeight), GraphicsUnit.Pixel);
                }
                else
                {
                    g.DrawImage(image, new Rectangle(iDestOffsetXAmount, iDestOffsetYAmount, iWidth, iHeight), new Rectangle(iOffsetAmountX, iOffsetAmountY, iOriginalWidth, iOriginalHeight), GraphicsUnit.Pixel);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Always writes JPEG whatever the source format, with quality from GetEncoderQuality. The
        /// caller owns and must dispose the returned MemoryStream.
        /// </summary>
        public static MemoryStream ResizeImageGdiToStream(Image image, Size size, int iCompressionLevel, bool bPreserveAspectRatio = true, System.Drawing.Imaging.PixelFormat destFormat = System.Drawing.Imaging.PixelFormat.Format24bppRgb)
        {
            int iOriginalWidth = image.Width;
            int iOriginalHeight = image.Height;
            double dWidthRatio = bPreserveAspectRatio ? ((double)size.Width / (double)iOriginalWidth) : 1.0;
            double dHeightRatio = bPreserveAspectRatio ? ((double)size.Height / (double)iOriginalHeight) : 1.0;
            double ratio;
            int iWidth = 0;
            int iHeight = 0;
            if (bPreserveAspectRatio)
            {
                if (dHeightRatio < dWidthRatio)
                {
                    ratio = dHeightRatio;
                }
                else
                {
                    ratio = dWidthRatio;
                }
                iWidth = (int)(iOriginalWidth * ratio);
                iHeight = (int)(iOriginalHeight * ratio);
            }
            else
            {
                iWidth = size.Width;
                iHeight = size.Height;
            }
            // The JPEG encoder and quality parameter are built before the size check, because the
            // zero-size branch also needs them.
            ImageCodecInfo jpegEncoder = GetEncoderInfo("image/jpeg");
            EncoderParameters myEncoderParameters = new EncoderParameters(1);
            EncoderParameter myEncoderParameter = new EncoderParameter(Encoder.Quality, GetEncoderQuality(iCompressionLevel));
            myEncoderParameters.Param[0] = myEncoderParameter;
            MemoryStream retVal = new MemoryStream();
            // With zero target sizes the original image is encoded without resizing; this branch
            // returns the stream without rewinding it.
            if (iWidth == 0 && iHeight == 0)
            {
                image.Save(retVal, jpegEncoder, myEncoderParameters);
                return retVal;
            }
            // ResizeImageGdi works out the same size from the same arguments, and the zero case
            // was already handled above, so tempBitmap is always a new bitmap and disposing it
            // cannot touch the caller's image.
            Bitmap tempBitmap = ResizeImageGdi(image, size, bPreserveAspectRatio, destFormat);
            try
            {
                if (tempBitmap != null)
                {
                    tempBitmap.Save(retVal, jpegEncoder, myEncoderParameters);
                }
            }
            finally
            {
                if (tempBitmap != null)
                {
                    tempBitmap.Dispose();
                }
            }
            // Rewinds so the caller can read the JPEG bytes from the start.
            retVal.Seek(0, SeekOrigin.Begin);
            return retVal;
        }

        /// <summary>
        /// Stacks bitmaps top to bottom, each centred horizontally, on one 24-bit canvas as wide as
        /// the widest bitmap and as tall as all included heights added together. Before stacking,
        /// bitmaps may be stretched to one shared size, and those resized copies replace entries in
        /// the caller's array.
        /// </summary>
        public static Bitmap CreateStitchedBitmap(ref Bitmap[] bitmapArray, List<int> imageIndexes, bool bOnlyIncludeSpecifiedImageIndexes)
        {
            if (bitmapArray == null)
            {
                throw new Exception("Bitmap Array cannot be null!");
            }
            int i;
            int iX = 0;
            int iY = 0;
            int iMaxWidthAccum = 0;
            int iMaxHeightAccum = 0;
            // The index list may not hold more entries than the array, though it can repeat an
            // index; a repeated index is counted in the canvas height and drawn once per repeat.
            int iBitmapArrayLength = bitmapArray.Count();
            if (imageIndexes != null)
            {
                if (imageIndexes.Count() > iBitmapArrayLength)
                {
                    throw new Exception("Count of imageIndexes cannot be greater than bitmapArray length!");
                }
            }

            // Once set, this flag stays true and means a common target size has been found; from
            // then on every non-empty bitmap reached in the loop is stretched to it.
            bool bKeepAspectRatio = Convert.ToBoolean(0);

            double dNewWidth = 0.0;
            double dNewHeight = 0.0;

            for (i = 0; ((i < iBitmapArrayLength)); i += 1)
            {
                if ((bitmapArray[i] != null))
                {
                    if (((bitmapArray[i].Width > 0) && (bitmapArray[i].Height > 0)))
                    {
                        // Until a target size exists, search for a reference: the first
                        // non-report, non-null bitmap from index 1 on that is narrower than the
                        // current one. Index 0 is never a reference.
                        if (!bKeepAspectRatio)
                        {
                            iX = 0;
                            for (int j = 1; ((iX == 0) && (j < iBitmapArrayLength)); j = (j + 1))
                            {
                                if ((!imageIndexes.Contains(j) && (bitmapArray[j] != null)))
                                {
                                    if ((bitmapArray[j].Width < bitmapArray[i].Width))
                                    {
                                        iX = j;
                                    }
                                }
                            }
                            // Example: a 1000x800 bitmap with a 640x480 reference gives
                            // 640*800/1000 = 512, which is not below 480, so the size becomes
                            // 600x480. The size is worked out once and used for all later bitmaps.
                            if ((iX != 0))
                            {
                                MediaUtils.GetResizedDimensions(bitmapArray[i].Width, bitmapArray[i].Height, bitmapArray[iX].Width, bitmapArray[iX].Height, out dNewWidth, out dNewHeight);
                                bKeepAspectRatio = Convert.ToBoolean(1);
                            }
                        }
                        // The resize stretches (aspect ratio off) to the shared size, and the
                        // clone is written back into the array. Bitmaps before the first one that
                        // found a reference keep their size.
                        if (bKeepAspectRatio)
                        {
                            Bitmap ts = MediaUtils.ResizeImageGdi(bitmapArray[i], new Size(((int)(dNewWidth)), ((int)(dNewHeight))), Convert.ToBoolean(0));
                            Bitmap temp = (Bitmap)ts.Clone();
                            bitmapArray[i] = temp;
                        }
                    }
                }

            }

            int iWidth = 0;
            int iHeight = 0;
            // The canvas size is measured over the same set of bitmaps that the drawing code below
            // paints, so the stack fills the canvas height exactly.
            if (bOnlyIncludeSpecifiedImageIndexes && imageIndexes.Any())
            {
                int iIndex = 0;
                for (i = 0; i < imageIndexes.Count(); i++)
                {
                    iIndex = imageIndexes[i];
                    if (bitmapArray[iIndex] != null)
                    {
                        iWidth = bitmapArray[iIndex].Width;
                        iHeight = bitmapArray[iIndex].Height;
                        if ((iWidth > iMaxWidthAccum))
                        {
                            iMaxWidthAccum = iWidth;
                        }
                        iMaxHeightAccum = (iMaxHeightAccum + iHeight);
                    }
                }
            }
            else
            {
                for (i = 0; i < iBitmapArrayLength; i += 1)
                {
                    if (bitmapArray[i] != null)
                    {
                        iWidth = bitmapArray[i].Width;
                        iHeight = bitmapArray[i].Height;
                        if (iWidth > iMaxWidthAccum)
                        {
                            iMaxWidthAccum = iWidth;
                        }
                        iMaxHeightAccum = (iMaxHeightAccum + iHeight);
                    }
                }
            }
            // Limits the canvas to 64 MiB at 3 bytes per 24-bit pixel. A 1024-wide stack 8000 high
            // needs 24,576,000 bytes and passes; above the limit an exception is thrown before any
            // allocation.
            int mbAmount = 64 * 1024 * 1024;
            long memSize;
            memSize = iMaxWidthAccum * iMaxHeightAccum * 3;
            if (memSize > mbAmount)
            {
                throw new Exception("No room for new stitched image. " + "Width: " + iMaxWidthAccum + " Height: " + iMaxHeightAccum);
            }
            Bitmap retVal = new Bitmap(iMaxWidthAccum, iMaxHeightAccum, PixelFormat.Format24bppRgb);
            using (var g = System.Drawing.Graphics.FromImage(retVal))
            {
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                // In include-only mode with a non-empty list, only the listed bitmaps are drawn,
                // in list order. Otherwise the listed ones come first and the rest follow in array
                // order.
                if (imageIndexes.Any() & bOnlyIncludeSpecifiedImageIndexes)
                {
                    for (i = 0; i < imageIndexes.Count(); i += 1)
                    {
                        int iIndex = imageIndexes[i];
                        if (bitmapArray[iIndex] != null)
                        {
                            iWidth = bitmapArray[iIndex].Width;
                            iHeight = bitmapArray[iIndex].Height;
                            int iXPosition;
                            if (iWidth == iMaxWidthAccum)
                            {
                                iXPosition = 0;
                            }
                            else
                            {
                                // Centres a narrower bitmap: on a 1000-wide canvas a 600-wide
                                // bitmap starts at 500 - 300 = 200. Integer division can leave it
                                // one pixel left of centre.
                                iXPosition = (iMaxWidthAccum / 2) - (iWidth / 2);
                            }
                            g.DrawImage(bitmapArray[iIndex], new Rectangle(iXPosition, iY, iWidth, iHeight), new Rectangle(0, 0, iWidth, iHeight), GraphicsUnit.Pixel);
                            iY = (iY + iHeight);
                        }
                    }
                }
                else
                {
                    if (imageIndexes.Any())
                    {
                        for (i = 0; i < imageIndexes.Count(); i += 1)
                        {
                            int iIndex = imageIndexes[i];
                            if (bitmapArray[iIndex] != null)
                            {
                                iWidth = bitmapArray[iIndex].Width;
                                iHeight = bitmapArray[iIndex].Height;
                                int iXPosition;
                                if (iWidth == iMaxWidthAccum)
                                {
                                    iXPosition = 0;
                                }
                                else
                                {
                                    iXPosition = (iMaxWidthAccum / 2) - (iWidth / 2);
                                }
                                g.DrawImage(bitmapArray[iIndex], new Rectangle(iXPosition, iY, iWidth, iHeight), new Rectangle(0, 0, iWidth, iHeight), GraphicsUnit.Pixel);
                                iY = (iY + iHeight);
                            }
                        }
                    }
                    // Listed indexes were drawn above, so they are skipped here and each bitmap
                    // appears once below them.
                    for (i = 0; i < iBitmapArrayLength; i += 1)
                    {
                        if (bitmapArray[i] != null)
                        {
                            if (!imageIndexes.Contains(i))
                            {
                                iWidth = bitmapArray[i].Width;
                                iHeight = bitmapArray[i].Height;
                                int iXPosition;
                                if (iWidth == iMaxWidthAccum)
                                {
                                    iXPosition = 0;
                                }
                                else
                                {
                                    iXPosition = (iMaxWidthAccum / 2) - (iWidth / 2);
                                }
                                g.DrawImage(bitmapArray[i], new Rectangle(iXPosition, iY, iWidth, iHeight), new Rectangle(0, 0, iWidth, iHeight), GraphicsUnit.Pixel);
                                iY = (iY + iHeight);
                            }
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Stitches the report images first and then all other bitmaps into one tall image, saves
        /// it through SaveBitmapToFile, and disposes it. The caller's array may be left holding
        /// resized copies.
        /// </summary>
        public static void ExportStitched(ref Bitmap[] bitmapArray, string strOutputFile, ImageFormat outputFormat, int iCompressionLevel, List<int> reportImageIndexes, int iMaxFileSize = 0)
        {
            List<int> reportImageItems;
            // An empty report list is passed on as a new empty list; either way the stitching call
            // runs with include-only off, so every non-null bitmap is part of the result.
            if (reportImageIndexes.Any())
            {
                reportImageItems = reportImageIndexes;
            }
            else
            {
                reportImageItems = new List<int>();
            }
            Bitmap stitchedBitmap = CreateStitchedBitmap(ref bitmapArray, reportImageItems, Convert.ToBoolean(0));
            if (stitchedBitmap != null)
            {
                SaveBitmapToFile(stitchedBitmap, strOutputFile, outputFormat, iCompressionLevel);
                stitchedBitmap.Dispose();
            }
        }
        /// <summary>
        /// Matching ignores case and expects the leading dot, so ".JPEG" gives Jpeg while "jpg"
        /// falls through to Bmp. A null argument throws.
        /// </summary>
        public static ImageFormat GetImageFormatForFileExt(string strExt)
        {
            ImageFormat retVal;
            String strNormalized = strExt.ToLower();
            if (strNormalized.Equals(".jpg") || strNormalized.Equals(".jpeg"))
            {
                retVal = ImageFormat.Jpeg;
            }
            else if (strNormalized.Equals(".gif"))
            {
                retVal = ImageFormat.Gif;
            }
            else if (strNormalized.Equals(".tif") || strNormalized.Equals(".tiff"))
            {
                retVal = ImageFormat.Tiff;
            }
            else if (strNormalized.Equals(".png"))
            {
                retVal = ImageFormat.Png;
            }
            else
            {
                // Bmp is the default for every extension not listed.
                retVal = ImageFormat.Bmp;
            }
            return retVal;
        }
        /// <summary>
        /// Inverse of GetImageFormatForFileExt using the short extensions ".jpg" and ".tif"; any
        /// other format gives ".bmp".
        /// </summary>
        public static string GetFileExtForImageFormat(ImageFormat fmt)
        {
            string retVal;
            if (fmt == ImageFormat.Jpeg)
            {
                retVal = ".jpg";
            }
            else if (fmt == ImageFormat.Gif)
            {
                retVal = ".gif";
            }
            else if (fmt == ImageFormat.Tiff)
            {
                retVal = ".tif";
            }
            else if (fmt == ImageFormat.Png)
            {
                retVal = ".png";
            }
            else
            {
                retVal = ".bmp";
            }
            return retVal;
        }

        /// <summary>
        /// Fits the source into the desired box while keeping its aspect ratio: one edge equals the
        /// box edge and the other is no larger.
        /// </summary>
        public static void GetResizedDimensions(double dSourceWidth, double dSourceHeight, double dDesiredWidth, double dDesiredHeight, out double dNewWidth, out double dNewHeight)
        {
            // Tries matching the width first. For source 1000x800 and box 640x480 the height would
            // be 512, which is not below 480, so the height becomes 480 and the width 480*1000/800
            // = 600.
            if (((dDesiredWidth * dSourceHeight) / dSourceWidth) < dDesiredHeight)
            {
                dNewWidth = dDesiredWidth;
                dNewHeight = (dDesiredWidth * dSourceHeight) / dSourceWidth;
            }
            else
            {
                dNewHeight = dDesiredHeight;
                dNewWidth = (dDesiredHeight * dSourceWidth) / dSourceHeight;
            }
        }

        /// <summary>
        /// Same fit as the double overload, but tries matching the height first. For source 400x200
        /// in a 100x100 box the width would be 200, which is not below 100, so the result is
        /// 100x50.
        /// </summary>
        public static void GetResizedDimensions(SizeF SourceSize, SizeF DesiredSize, out SizeF NewSize)
        {
            NewSize = new SizeF();
            if (((DesiredSize.Height * SourceSize.Width) / SourceSize.Height) < DesiredSize.Width)
            {
                NewSize.Height = DesiredSize.Height;
                NewSize.Width = ((DesiredSize.Height * SourceSize.Width) / SourceSize.Height);
            }
            else
            {
                NewSize.Width = DesiredSize.Width;
                NewSize.Height = ((DesiredSize.Width * SourceSize.Height) / SourceSize.Width);
            }
        }

        /// <summary>
        /// Draws smallerBmp onto largerBmp in place at point, at its own size, and returns that
        /// same largerBmp instance rather than a copy.
        /// </summary>
        public static Bitmap SuperimposeBitmap(Bitmap largerBmp, Bitmap smallerBmp, Point point, CompositingMode mode = CompositingMode.SourceCopy, CompositingQuality quality = CompositingQuality.HighQuality, Boolean withTransparency = false)
        {
            using (var g = Graphics.FromImage(largerBmp))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                // With the default SourceCopy the overlay's pixels, alpha included, replace the
                // pixels under it instead of blending with them.
                g.CompositingMode = mode;
                g.CompositingQuality = quality;
                if (withTransparency)
                {
                    // MakeTransparent changes smallerBmp itself, so the caller's bitmap keeps the
                    // transparency after this call.
                    smallerBmp.MakeTransparent();
                }
                g.DrawImageUnscaled(smallerBmp, point);
            }
            return largerBmp;
        }

        /// <summary>
        /// Copies every frame into a new file with the chosen codec, keeping the source width,
        /// height and frame rate, then opens the output once as a check.
        /// </summary>
        public static void ReEncodeVideo(FileInfo fileInput, FileInfo fileOutput, Accord.Video.FFMPEG.VideoCodec outputCodec)
        {
            using (Accord.Video.FFMPEG.VideoFileReader fileReader = new Accord.Video.FFMPEG.VideoFileReader())
            {
                fileReader.Open(fileInput.FullName);
                using (Accord.Video.FFMPEG.VideoFileWriter fileWriter = new Accord.Video.FFMPEG.VideoFileWriter())
                {
                    fileWriter.Open(fileOutput.FullName, fileReader.Width, fileReader.Height, fileReader.FrameRate, outputCodec);
                    while (true)
                    {
                        // Each frame is disposed right after it is written, so memory use stays
                        // flat for long videos; a null frame marks the end of the input.
                        using (Bitmap currentFrame = fileReader.ReadVideoFrame())
                        {
                            if (currentFrame == null)
                            {
                                break;
                            }

                            fileWriter.WriteVideoFrame(currentFrame);
                        }
                    }
                    fileWriter.Close();
                }

                fileReader.Close();
            }

            // Opening the finished file with a new reader is the only check of the output; any
            // exception raised by Open reaches the caller.
            using (var checkReader = new Accord.Video.FFMPEG.VideoFileReader())
            {
                checkReader.Open(fileOutput.FullName);
            }

        }

        /// <summary>
        /// Paints solid rectangles over the image in place; a null image is ignored without an
        /// error.
        /// </summary>
        public static void RedactImage(System.Drawing.Image thisImage, System.Drawing.Rectangle[] redactRects, Color brushColor)
        {
            if (thisImage == null)
            {
                return;
            }
            SolidBrush redactionColor = new SolidBrush(brushColor);
            using (var graphicsObj = System.Drawing.Graphics.FromImage(thisImage))
            {
                graphicsObj.FillRectangles(redactionColor, redactRects);
            }
        }
    }
}
