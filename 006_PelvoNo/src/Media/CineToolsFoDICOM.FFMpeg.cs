/*
 * Converts one DICOM cine file into a video with Accord's FFMPEG VideoFileWriter and returns a
 * ConvertCineRet carrying success, a text log, the bit depth, the fallback state and the duration.
 * EncodeFFMpegFromDicomFile first rejects files that are partial, not 8-bit, whose fallback state
 * is not Native, that have no pixel data, or that declare more frames than the pixel data holds
 * (checked by FrameCountFitsPixelData). It then picks a frame rate, an output size and a bit-rate
 * argument, opens the writer and feeds it frames in batches through the shared decodedFrames
 * array. The decoding of one batch on a worker thread overlaps the writing of the previous one,
 * and on a failure in the writing phase the partial output file is deleted.
 */
using System;
using System.IO;
using System.Threading;
using System.Drawing;
using System.Globalization;
using Dicom;
using Dicom.Imaging;
using System.Linq;
using Accord.Video.FFMPEG;
using Accord.Math;
using Newtonsoft.Json;

namespace PelvoNo.Media
{
    public partial class CineToolsFoDICOM
    {
        /// <summary>
        /// Failures come back as Success false with a log entry rather than as exceptions, since
        /// everything below runs inside a catch-all; a null or empty strMegabitTarget is replaced
        /// with "3M".
        /// </summary>
        public ConvertCineRet EncodeFFMpegFromDicomFile(string strDICOMFile, string strOutputVideoFile, bool bAnonymous, bool bFlipRotate, bool bCrop, VideoCodec VCodec = VideoCodec.VP8, string strMegabitTarget = "3M")
        {
            ConvertCineRet Ret = new ConvertCineRet(true);

            if (string.IsNullOrEmpty(strMegabitTarget))
            {
                strMegabitTarget = "3M";
            }

            try
            {
                // ReadLargeOnDemand leaves large elements such as pixel data to be read when
                // accessed; IsPartial being true means no DICOM meta information was found, which
                // ends the conversion.
                DicomFile file = DicomFile.Open(strDICOMFile, FileReadOption.ReadLargeOnDemand);
                Ret.Success = (!file.IsPartial);
                if (!Ret.Success) { string strError = "File does not have DICOM meta information."; Ret.Log.Add(strError); return Ret; }

                // Ret.Blacklist holds the bit depth here; only a depth of exactly 8 goes on, and
                // anything else returns with that depth in the log.
                Ret.Blacklist = GetBitDepth(file);
                Ret.Success = ((int)Ret.Blacklist == 8);
                if (!Ret.Success) { string strError = "Unsupported bit deepth: " + (Ret.Blacklist).ToString(); Ret.Log.Add(strError); return Ret; }

                Ret.Fallback = MediaUtilsFoDICOM.IsFallbackDicom(file);
                // A PendingNative state is settled by rendering the image once: RenderDicomImage
                // overwrites both Blacklist and Fallback through its out parameters, and the
                // bitmap is only a probe, so it is disposed straight away.
                if (Ret.Fallback == FallbackDicom.PendingNative)
                {
                    Bitmap bm = MediaUtils.RenderDicomImage(strDICOMFile, out Ret.Blacklist, out Ret.Fallback);
                    // A failed render that still reports PendingFallback becomes
                    // FallBackNotDetermined, which also fails the Native check below.
                    if ((bm == null) && (Ret.Fallback == FallbackDicom.PendingFallback))
                    {
                        Ret.Fallback = FallbackDicom.FallBackNotDetermined;
                    }
                    if (bm != null)
                    {
                        bm.Dispose();
                    }
                }
                // Only a Native result continues; any other state returns with Success false and
                // no log entry added here.
                Ret.Success = (Ret.Fallback == FallbackDicom.Native);
                if (!Ret.Success) { return Ret; }

                // nMillisecondsFromFrameRate holds FrameTime as milliseconds per frame; fps is
                // only set when that stays zero, and the writer's rate is built from whichever of
                // the two was chosen.
                decimal fps = 0, nMillisecondsFromFrameRate = 0;
                string strDICOM_FrameTime = string.Empty;
                if (file.Dataset.Contains(DicomTag.FrameTime))
                {
                    if (!file.Dataset.TryGetSingleValue<string>(DicomTag.FrameTime, out strDICOM_FrameTime))
                    {
                        strDICOM_FrameTime = string.Empty;
                    }
                    // If we found a value but were unable to process it then default to 30fps.
                    if (!string.IsNullOrEmpty(strDICOM_FrameTime))
                    {
                        // Invariant culture and Float style make "33.3" parse the same under any
                        // machine locale; a parse failure leaves 0, which falls through to
                        // CineRate.
                        if (!decimal.TryParse(strDICOM_FrameTime, NumberStyles.Float, CultureInfo.InvariantCulture, out nMillisecondsFromFrameRate))
                        {
                            nMillisecondsFromFrameRate = 0;
                        }
                    }
                }
                // CineRate is used only when FrameTime was missing, empty, unparsable or zero; a
                // missing, unreadable, zero or negative CineRate gives 30 fps.
                if (nMillisecondsFromFrameRate == 0)
                {
                    int nFPS_FromDICOM = 30;
                    if (file.Dataset.Contains(DicomTag.CineRate))
                    {
                        if (!file.Dataset.TryGetSingleValue<int>(DicomTag.CineRate, out nFPS_FromDICOM))
                        {
                            nFPS_FromDICOM = 30;
                        }
                    }
                    if (nFPS_FromDICOM > 0)
                    {
                        fps = nFPS_FromDICOM;
                    }
                    else
                    {
                        fps = 30;
                    }
                }

                // nFrames stays 1 when NumberOfFrames is absent, so a single-frame image becomes a
                // one-frame video.
                int nFrames = 1;
                int nSamplesPerPixel = 1;
                string strPhotometricInterpretation = string.Empty;
                string strTransferSyntaxUID = string.Empty;
                if (file.Dataset.Contains(DicomTag.PixelData))
                {
                    // TransferSyntaxUID, SamplesPerPixel and PhotometricInterpretation are only
                    // logged; none of them changes the encoding path in this method.
                    if (file.Dataset.Contains(DicomTag.TransferSyntaxUID))
                    {
                        if (file.Dataset.TryGetSingleValue<string>(DicomTag.TransferSyntaxUID, out strTransferSyntaxUID))
                        {
                            Ret.Log.Add(DicomTag.TransferSyntaxUID + " = " + strTransferSyntaxUID);
                        }
                        else
                        {
                            Ret.Log.Add("Unable to read " + DicomTag.TransferSyntaxUID);
                        }
                    }
                    if (file.Dataset.Contains(DicomTag.NumberOfFrames))
                    {
                        if (file.Dataset.TryGetSingleValue<int>(DicomTag.NumberOfFrames, out nFrames))
                        {
                            // The declared count is checked against the pixel data before it sizes
                            // decodedFrames and the progress bar, so a count larger than the
                            // stored frames fails here rather than during decoding.
                            if (!FrameCountFitsPixelData(file.Dataset, nFrames))
                            {
                                Ret.Success = false;
                                Ret.Log.Add("Invalid " + DicomTag.NumberOfFrames + " = " + nFrames.ToString());
                                return Ret;
                            }
                            if (m_ShowProgress)
                            {
                                m_Tools.SetProgressBarMax(nFrames);
                            }
                            Ret.Log.Add(DicomTag.NumberOfFrames + " = " + nFrames.ToString());

                        }
                        else
                        {
                            // An unreadable NumberOfFrames fails the conversion, but the remaining
                            // tags are still read and logged before the return further down.
                            Ret.Success = false; Ret.Log.Add("Unable to read " + DicomTag.NumberOfFrames);
                        }
                    }
                    if (file.Dataset.Contains(DicomTag.SamplesPerPixel))
                    {
                        if (file.Dataset.TryGetSingleValue<int>(DicomTag.SamplesPerPixel, out nSamplesPerPixel))
                        {
                            Ret.Log.Add(DicomTag.SamplesPerPixel + " = " + nSamplesPerPixel.ToString());
                        }
                        else
                        {
                            Ret.Log.Add("Unable to read " + DicomTag.SamplesPerPixel);
                        }
                    }
                    if (file.Dataset.Contains(DicomTag.PhotometricInterpretation))
                    {
                        if (file.Dataset.TryGetSingleValue<string>(DicomTag.PhotometricInterpretation, out strPhotometricInterpretation))
                        {
                            Ret.Log.Add(DicomTag.PhotometricInterpretation + " = " + strPhotometricInterpretation);
                        }
                        else
                        {
                            Ret.Log.Add("Unable to read " + DicomTag.PhotometricInterpretation);
                        }
                    }
                }
                else
                {
                    Ret.Success = false;
                    string strError = "Unable to read pixel data. This DICOM image has no pixels.";
                    Ret.Log.Add(strError);
                }

                // sz starts at zero, so it always takes the image's own width and height; the
                // output is then either the default box sz2 or the maximum box, never the source
                // size. An image that fits the default box, or exceeds it but stays within
                // kMaxROWS by kMaxCOLS, gets the default size; only one exceeding the maximum in
                // either dimension gets the maximum size.
                SizeF sz = new SizeF(0, 0);
                Size sz2 = new Size(DEFAULT_ROWS, DEFAULT_COLS);
                Size desiredSize = new Size(DEFAULT_ROWS, DEFAULT_COLS);
                Size fitSize;
                DicomImage img = null;
                if (Ret.Success)
                {
                    img = new DicomImage(strDICOMFile);
                    // decodedFrames is a shared field indexed by absolute frame number and sized
                    // for every frame; the writing loop below reads it by range and clears each
                    // slot after use.
                    decodedFrames = new Bitmap[nFrames];
                    if (sz.Width == 0 || sz.Height == 0)
                    {
                        sz.Width = img.Width;
                        sz.Height = img.Height;
                    }
                    if (sz.Width > sz2.Width || sz.Height > sz2.Height)
                    {
                        if (sz.Width > Constants.Constants.kMaxROWS || sz.Height > Constants.Constants.kMaxCOLS)
                        {
                            fitSize = new Size(Constants.Constants.kMaxROWS, Constants.Constants.kMaxCOLS);
                        }
                        else
                        {
                            fitSize = new Size(sz2.Width, sz2.Height);
                        }
                        desiredSize.Width = fitSize.Width;
                        desiredSize.Height = fitSize.Height;
                    }
                    else
                    {
                        desiredSize.Width = sz2.Width;
                        desiredSize.Height = sz2.Height;
                    }
                }
                if (!Ret.Success) { return Ret; }

                using (VideoFileWriter vwriter = new VideoFileWriter())
                {
                    int nCRF = 0;

                    // The last argument of Open comes from strMegabitTarget: a value containing
                    // "bps" contributes the integer before it, so "500bps" gives 500 while "3Mbps"
                    // fails to parse and gives 1; a value without "bps", such as the default "3M",
                    // gives 2.
                    if (strMegabitTarget.Contains("bps"))
                    {
                        if (!int.TryParse(strMegabitTarget.Substring(0, strMegabitTarget.IndexOf("bps")), out nCRF))
                        {
                            nCRF = 1;
                        }
                    }
                    else
                    {
                        nCRF = 2;
                    }

                    Rational rtl_fps;
                    // With a FrameTime the rate is 1000 over the rounded milliseconds, so 33.3 ms
                    // gives 1000/33, about 30.3 fps; otherwise the whole-number fps becomes a
                    // Rational within 0.001, so 30 gives 30/1.
                    if (nMillisecondsFromFrameRate == 0)
                    {
                        rtl_fps = Rational.FromDecimal(fps, 0.001m);
                    }
                    else
                    {
                        rtl_fps = new Rational(1000, (int)Math.Round(nMillisecondsFromFrameRate));
                    }

                    // The writer is opened at desiredSize, and the bitmaps in decodedFrames are
                    // passed to WriteVideoFrame as they are, with no resizing in this method.
                    vwriter.Open(strOutputVideoFile, desiredSize.Width, desiredSize.Height, rtl_fps, VCodec, nCRF);

                    int nStartingFrame = 0;                             // Start at this frame
                    int nFramesDone = 0;                                // Frames written so far
                    // A batch size of zero or less falls back to one frame per processor.
                    int nNumFrames = (m_FrameBatchSize <= 0) ? Environment.ProcessorCount : m_FrameBatchSize;         // Number of frames to do in each batch
                    int nBatchFrames = 0;                               // Number of frames in the current batch
                    int nFrame = 0;                                     // The current batch starts at nFrame
                    int nEndFrame = 0;                                  // ... and ends at nEndFrame
                    int nNextFrames = 0;                                // Number of frames in the next batch
                    int nStartFrame = 0;                                // The next batch starts at nStartFrame
                    int nNextEndFrame = 0;                              // ... and ends at nNextEndFrame

                    bool bSwap = false;
                    bool bLast = false;

                    // Passes alternate on bSwap. Without a swap, the batch at nFrame is decoded on
                    // decodeThread, a worker convertThread is started on the following batch, and
                    // the first batch is written while that worker runs; with a swap, the worker
                    // is joined and its batch is written. For 10 frames in batches of 4: pass one
                    // decodes 0-4, starts 4-8 and writes 0-4; pass two joins and writes 4-8; pass
                    // three decodes and writes 8-10, then breaks.
                    while (Ret.Success && nFramesDone < nFrames)
                    {
                        if (bSwap)
                        {
                            // Joining first ensures the worker is done with its slots of
                            // decodedFrames before they are written; nFrame and nBatchFrames set
                            // here prepare the next non-swap pass, not this one.
                            convertThread.Join();
                            convertThread = null;
                            nStartingFrame = nNextEndFrame;
                            nBatchFrames = nFrames - nStartingFrame;
                            if (nBatchFrames > nNumFrames)
                            {
                                nBatchFrames = nNumFrames;
                            }
                            else
                            {
                                // bLast is set once the remaining frames fit in one batch, and it
                                // stops any further worker from being started.
                                bLast = true;
                            }
                            nFrame = nStartingFrame;
                        }
                        // Only the very first pass sizes its batch here; later non-swap passes
                        // reuse the nFrame and nBatchFrames left by the swap pass before them.
                        if (nStartingFrame == 0)
                        {
                            nBatchFrames = nFrames - nFrame;
                            if (nBatchFrames > nNumFrames)
                            {
                                nBatchFrames = nNumFrames;
                            }
                            else
                            {
                                bLast = true;
                            }
                        }

                        nEndFrame = nFrame + nBatchFrames;

                        // The frame range travels in Width (first frame) and Height (end,
                        // exclusive), and the bAnonymous, bFlipRotate and bCrop flags travel in
                        // IsCompressed, DeleteSource and IsValid; on a swap pass this object is
                        // built but not used.
                        DicomImageInfo pParms = new DicomImageInfo
                        {
                            Mode = BatchKind.CINE_TOOLS_DICOM_ENCODING_1,
                            Width = nFrame,
                            Height = nEndFrame,
                            Path = strDICOMFile,
                            File = file,
                            Image = img,
                            OriginalSize = desiredSize,
                            DisplaySize = sz2,
                            IsCompressed = bAnonymous,
                            DeleteSource = bFlipRotate,
                            IsValid = bCrop
                        };

                        if (!bSwap)
                        {
                            decodeThread = new Thread(new ParameterizedThreadStart(ProcessFramesParallel));
                            decodeThread.IsBackground = true;
                            decodeThread.Start(pParms);
                            // Joining at once makes this batch synchronous; only the worker
                            // started below overlaps with writing.
                            decodeThread.Join(); decodeThread = null;
                            nStartingFrame = nEndFrame;
                        }
                        // Allocate next parallel number of frames
                        if (!bSwap && !bLast)
                        {
                            nNextFrames = nFrames - nStartingFrame;
                            if (nNextFrames > nNumFrames)
                            {
                                nNextFrames = nNumFrames;
                            }
                            else
                            {
                                bLast = true;
                            }
                            nStartFrame = nStartingFrame;
                            nNextEndFrame = nStartFrame + nNextFrames;

                            // The worker's batch gets the second batch mode and Image null, while
                            // the synchronous batch above gets the DicomImage opened earlier.
                            DicomImageInfo pNextParms = new DicomImageInfo
                            {
                                Mode = BatchKind.CINE_TOOLS_DICOM_ENCODING_2,
                                Width = nStartFrame,
                                Height = nNextEndFrame,
                                Path = strDICOMFile,
                                File = file,
                                Image = null,
                                OriginalSize = desiredSize,
                                DisplaySize = sz2,
                                IsCompressed = bAnonymous,
                                DeleteSource = bFlipRotate,
                                IsValid = bCrop
                            };

                            convertThread = new Thread(new ParameterizedThreadStart(ProcessFramesParallel));
                            convertThread.IsBackground = true;
                            convertThread.Start(pNextParms);
                        }
                        int nImgStart, nImgEnd;
                        // On a swap pass the frames written are the worker's range nStartFrame to
                        // nNextEndFrame, not the nFrame range prepared for the next pass.
                        if (bSwap)
                        {
                            nImgStart = nStartFrame;
                            nImgEnd = nNextEndFrame;
                        }
                        else
                        {
                            nImgStart = nFrame;
                            nImgEnd = nEndFrame;
                        }
                        int nPrevFrames = nFramesDone;
                        for (int ii = nImgStart; ii < nImgEnd; ii += 1)
                        {
                            // Null slots are skipped without being counted, so an undecoded frame
                            // is left out of the video rather than failing the write.
                            if (decodedFrames[ii] != null)
                            {
                                try
                                {
                                    vwriter.WriteVideoFrame(decodedFrames[ii]);

                                    nFramesDone = nFramesDone + 1;
                                    if (m_ShowProgress)
                                    {
                                        m_Tools.StepProgressBar();
                                    }
                                }
                                catch (Exception EX)
                                {
                                    // A write exception marks failure, but the for loop still goes
                                    // through the rest of the batch, and the while condition then
                                    // stops further batches.
                                    Ret.Success = false;

                                    string strError = "Exception: " + EX.Message;
                                    Ret.Log.Add(strError);
                                }
                                finally
                                {
                                    // Each slot is disposed and nulled once used, so a written
                                    // bitmap is not kept alive by the shared array.
                                    if (decodedFrames[ii] != null)
                                    {
                                        decodedFrames[ii].Dispose();
                                        decodedFrames[ii] = null;
                                    }
                                }
                            }
                        }
                        // A batch that adds no frames at all fails the conversion, which catches
                        // pixel data that decodes to nothing.
                        if (nFramesDone == nPrevFrames)
                        {
                            Ret.Success = false;
                            Ret.Log.Add("No frames processed. dataset.getImages() does not have pixels?");
                        }

                        // Release mem per released images.
                        GC.Collect(0, GCCollectionMode.Optimized);
                        // This break ends the loop once the last frame's range is written, even
                        // when skipped null slots leave nFramesDone below nFrames.
                        if (nImgEnd >= nFrames)
                        {
                            break;
                        }
                        bSwap = !bSwap;
                    }
                    if (Ret.Success)
                    {
                        // The duration is in seconds, as the other engines give it and the viewer
                        // shows it: the frames written over the frame rate.
                        decimal secs = nFramesDone;
                        decimal secst = secs;
                        Rational ufps = vwriter.FrameRate;
                        // For example 90 frames written at 30/1 gives 3 seconds, rounded to a
                        // whole number.
                        Ret.Duration = (int)Math.Round(secst / (decimal)ufps.Value);
                    }
                    // If an exception escapes the loop, the using block still disposes the writer
                    // before the outer catch runs.
                    vwriter.Close();
                }
            }
            catch (Exception EX)
            {
                Ret.Success = false;
                string strError = "Exception: " + EX.Message;
                Ret.Log.Add(strError);
            }

            // Cleanup.
            if (!Ret.Success)
            {
                // Only failures from the writing phase or caught exceptions reach here, since the
                // earlier checks return directly; the partial video is removed, and an error while
                // deleting is only logged.
                try
                {
                    if (File.Exists(strOutputVideoFile))
                    {
                        File.Delete(strOutputVideoFile);
                    }
                }
                catch (Exception EX)
                {
                    string strError = "Exception deleting " + strOutputVideoFile + " = " + EX.Message;
                    Ret.Log.Add(strError);
                }
            }

            return Ret;
        }

        /// <summary>
        /// Accepts NumberOfFrames only when the stored pixel data can hold that many frames; a
        /// count below 1, or pixel data that is neither a fragment sequence nor a buffered element,
        /// is rejected.
        /// </summary>
        private static bool FrameCountFitsPixelData(DicomDataset dataset, int nFrames)
        {
            if (nFrames < 1)
            {
                return false;
            }
            DicomItem item = dataset.GetDicomItem<DicomItem>(DicomTag.PixelData);
            DicomFragmentSequence fragments = item as DicomFragmentSequence;
            // Encapsulated pixel data is a fragment sequence, and the count passes only if there
            // are at least as many fragments as frames.
            if (fragments != null)
            {
                return nFrames <= fragments.Fragments.Count;
            }
            DicomElement element = item as DicomElement;
            // An element without a buffer gives no size to check against, so the count is
            // rejected.
            if (element == null || element.Buffer == null)
            {
                return false;
            }
            // Native data must hold whole frames: for a 3,000,000-byte buffer and 640×480
            // single-sample 8-bit frames of 307,200 bytes, integer division gives 9, so 9 frames
            // pass and 10 fail.
            long frameSize = DicomPixelData.Create(dataset).UncompressedFrameSize;
            if (frameSize <= 0)
            {
                // A zero or negative frame size fails the check before it could be used as a
                // divisor.
                return false;
            }
            return nFrames <= (long)element.Buffer.Size / frameSize;
        }
    }
}
