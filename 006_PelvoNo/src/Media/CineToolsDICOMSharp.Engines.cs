using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using Accord.Math;
using Accord.Video.FFMPEG;
using BumpKit;
using DICOMSharp.Data;
using DICOMSharp.Data.Tags;
using SharpAvi;
using SharpAvi.Output;

namespace PelvoNo.Media
{
    /// <summary>
    /// The conversions of the DICOMSharp backend: the frames of a cine file, rendered batch by
    /// batch by FillBatchedBitmapArray, written as an AVI, a video or a GIF.
    /// </summary>
    public partial class CineToolsDICOMSharp
    {
        /// <summary>
        /// An AVI of uncompressed 24-bit frames at the file's frame rate (its width a multiple of
        /// 4, so that rows need no padding).
        /// </summary>
        internal static ConvertCineRet CreateAVIFromDicomFile(CineToolsDICOMSharp owner, string strDICOMFile, string strOutputAVI, bool bAnonymous, bool bFlipRotate, bool bCrop)
        {
            AviWriter writer = null;
            IAviVideoStream stream = null;
            return owner.WriteFrames(strDICOMFile, strOutputAVI, bAnonymous, bFlipRotate, bCrop, 4, (size, fps) =>
            {
                writer = new AviWriter(strOutputAVI) { FramesPerSecond = fps, EmitIndex1 = true };
                stream = writer.AddVideoStream(size.Width, size.Height, BitsPerPixel.Bpp24);
                stream.Codec = CodecIds.Uncompressed;
            }, frame =>
            {
                byte[] bytes = GetBgr24Bytes(frame);
                stream.WriteFrame(true, bytes, 0, bytes.Length);
            }, () => writer?.Close());
        }

        /// <summary>
        /// A video in the codec (by the file's extension when Default) at the bit rate given as
        /// "3M", "1350K" or bits per second.
        /// </summary>
        internal static ConvertCineRet ConvertDICOMFileToVideoAccord(CineToolsDICOMSharp owner, string strDICOMFile, string strOutputVideo, bool bAnonymous, bool bFlipRotate, bool bCrop,
            VideoCodec VCodec, string strMegabitTarget)
        {
            var writer = new VideoFileWriter();
            return owner.WriteFrames(strDICOMFile, strOutputVideo, bAnonymous, bFlipRotate, bCrop, 2,
                (size, fps) => writer.Open(strOutputVideo, size.Width, size.Height, Rational.FromDecimal(fps, 0.001m), VCodec, GetBitRate(strMegabitTarget)),
                frame => writer.WriteVideoFrame(frame), writer.Close);
        }

        /// <summary>
        /// A looping GIF of the frames at the file's frame rate; BD tells why a blacklisted file
        /// was refused.
        /// </summary>
        public bool ConvertDICOMFileToGIF(string strDICOMFile, string strOutputGIF, bool bAnonymous, out BlacklistedDicom BD)
        {
            FileStream output = null;
            GifEncoder gif = null;
            TimeSpan delay = TimeSpan.Zero;
            ConvertCineRet ret = WriteFrames(strDICOMFile, strOutputGIF, bAnonymous, false, false, 1, (size, fps) =>
            {
                output = new FileStream(strOutputGIF, FileMode.Create);
                gif = new GifEncoder(output, size.Width, size.Height);
                delay = TimeSpan.FromMilliseconds((double)(1000m / fps));
            }, frame => gif.AddFrame(frame, 0, 0, delay), () =>
            {
                gif?.Dispose();
                output?.Dispose();
            });
            BD = ret.Blacklist;
            foreach (string line in ret.Log)
            {
                Logging.Log.Error(Logging.LogLevel.Warning, line, line);
            }
            return ret.Success;
        }

        /// <summary>
        /// Renders the frames of the file (at their own size; for iAlign above 1 the width cut to a
        /// multiple of it and the height to an even number, as video encoders need) and hands
        /// them in order to write, once open has their size and rate (frames per second); close
        /// ends the output, which is removed when the conversion failed. The duration is in whole
        /// seconds, rounded up.
        /// </summary>
        private ConvertCineRet WriteFrames(string strDICOMFile, string strOutputFile, bool bAnonymous, bool bFlipRotate, bool bCrop, int iAlign,
            Action<Size, decimal> open, Action<Bitmap> write, Action close)
        {
            var ret = new ConvertCineRet(false);
            try
            {
                var dd = new DICOMData();
                if (!dd.ParseFile(strDICOMFile, true, m_DICOMSharpLogger))
                {
                    ret.Log.Add("Could not read " + strDICOMFile);
                    return ret;
                }
                ret.Blacklist = MediaUtilsDICOMSharp.IsBlacklistedDicom(dd);
                if (ret.Blacklist != BlacklistedDicom.NotBlacklisted)
                {
                    ret.Log.Add(strDICOMFile + " is not converted: " + ret.Blacklist);
                    return ret;
                }
                Bitmap first = MediaUtilsDICOMSharp.RenderDicomImage(dd, 0, m_BGRFlip);
                if (first == null)
                {
                    ret.Log.Add("Could not render " + strDICOMFile);
                    return ret;
                }
                int frames = Math.Max(1, (int)ReadNumber(dd, DICOMTags.NumberOfFrames, 1));
                decimal fps = GetFramesPerSecond(dd);
                var bounds = new Size(first.Width, first.Height);
                Size size = iAlign > 1 ? new Size(Math.Max(iAlign, bounds.Width / iAlign * iAlign), Math.Max(2, bounds.Height & ~1)) : bounds;
                open(size, fps);

                int batch = m_FrameBatchSize > 0 ? m_FrameBatchSize : Environment.ProcessorCount;
                int written = 0;
                m_BmpBatchArray = new Bitmap[frames];
                for (int from = 0; from < frames; from += batch)
                {
                    int to = Math.Min(frames, from + batch);
                    FillBatchedBitmapArray(new FrameWorkItem
                    {
                        storageKind = FrameStorageKind.Primary,
                        fileName = strDICOMFile,
                        dicomData = dd,
                        bitmap = from == 0 ? first : null,
                        fromIndex = from,
                        toIndex = to,
                        targetSize = size,
                        boundsSize = bounds,
                        anonymize = bAnonymous,
                        flipRotate = bFlipRotate,
                        crop = bCrop
                    });
                    for (int i = from; i < to; i++)
                    {
                        if (m_BmpBatchArray[i] == null)
                            continue;
                        write(m_BmpBatchArray[i]);
                        m_BmpBatchArray[i].Dispose();
                        m_BmpBatchArray[i] = null;
                        written++;
                        if (m_ShowProgress)
                            m_Tools.StepProgressBar();
                    }
                }
                ret.Success = written > 0;
                ret.Duration = (int)decimal.Ceiling(written / fps);
                if (!ret.Success)
                    ret.Log.Add("No frame of " + strDICOMFile + " could be rendered.");
            }
            catch (Exception ex)
            {
                ret.Success = false;
                ret.Log.Add("Converting " + strDICOMFile + " failed: " + StringHelpers.GetExceptionDetailsString(ex));
            }
            finally
            {
                try
                {
                    close();
                }
                catch (Exception ex)
                {
                    ret.Success = false;
                    ret.Log.Add("Could not finish " + strOutputFile + ": " + StringHelpers.GetExceptionDetailsString(ex));
                }
            }
            if (!ret.Success && File.Exists(strOutputFile))
            {
                File.Delete(strOutputFile);
            }
            return ret;
        }

        /// <summary>
        /// From the frame time (milliseconds), else the cine rate, else the recommended display
        /// rate; 30 when none is given.
        /// </summary>
        private static decimal GetFramesPerSecond(DICOMData dd)
        {
            decimal frameTime = ReadNumber(dd, DICOMTags.FrameTime, 0);
            if (frameTime > 0)
                return 1000m / frameTime;
            decimal rate = ReadNumber(dd, DICOMTags.CineRate, 0);
            if (rate <= 0)
                rate = ReadNumber(dd, DICOMTags.RecommendedDisplayFrameRate, 0);
            return rate > 0 ? rate : 30;
        }

        private static decimal ReadNumber(DICOMData dd, uint tag, decimal dDefault)
        {
            decimal value;
            return dd.Elements.TryGetValue(tag, out var element)
                && decimal.TryParse(element.Display.Split('\\')[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : dDefault;
        }

        /// <summary>
        /// "3M" and "1350K" as bits per second; plain digits as they are; 0 (the codec's own rate)
        /// for anything else.
        /// </summary>
        private static int GetBitRate(string strMegabitTarget)
        {
            string text = (strMegabitTarget ?? string.Empty).Trim().ToUpperInvariant();
            decimal scale = text.EndsWith("M") ? 1000000m : text.EndsWith("K") ? 1000m : 1m;
            decimal value;
            return decimal.TryParse(text.TrimEnd('M', 'K'), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? (int)(value * scale) : 0;
        }

        /// <summary>
        /// The pixels of the frame, 3 bytes each (blue, green, red), rows from the top.
        /// </summary>
        private static byte[] GetBgr24Bytes(Bitmap frame)
        {
            BitmapData data = frame.LockBits(new Rectangle(0, 0, frame.Width, frame.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                var bytes = new byte[frame.Width * 3 * frame.Height];
                for (int y = 0; y < frame.Height; y++)
                    Marshal.Copy(data.Scan0 + y * data.Stride, bytes, y * frame.Width * 3, frame.Width * 3);
                return bytes;
            }
            finally
            {
                frame.UnlockBits(data);
            }
        }

        /// <summary>
        /// A copy of the bitmap of its own, 24 bits a pixel as a BMP holds them.
        /// </summary>
        private static Bitmap cloneAsBMPInMemory(Bitmap bmp)
        {
            return bmp.Clone(new Rectangle(0, 0, bmp.Width, bmp.Height), PixelFormat.Format24bppRgb);
        }
    }
}
