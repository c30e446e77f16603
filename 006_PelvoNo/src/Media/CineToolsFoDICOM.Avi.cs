using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace PelvoNo.Media
{
    public partial class CineToolsFoDICOM
    {

        /// <summary>
        /// Create an AVI from a DICOM file. Compliant with Motion JPEG compression XA1, XA2 and XA3. But not MPEG.
        /// </summary>
        /// <param name="strDICOMFile">The path and filename of the source DICOM file.</param>
        /// <param name="strOutputAVI">The path and filename of the output AVI file.</param>
        /// <param name="bAnonymous">True if all of the rectangular area overlays at the beginning of the images are to be removed, otherwise is false.</param>
        /// <param name="bFlipRotate">True if the images are to be rotated and/or flipped according to the DICOM image information, otherwise is false.</param>
        /// <param name="bCrop">True if any black space is to be removed from the ends of the images, otherwise is false.</param>
        /// <returns>A ConvertCineRet object containing an indication as to whether or not the conversion process succeeded, a list of log messages, the bit depth, the fallback state and the duration.</returns>
        public ConvertCineRet CreateAVIFromDicomFile(string strDICOMFile, string strOutputAVI, bool bAnonymous, bool bFlipRotate, bool bCrop)
        {
            // c is returned on every path, including the early exits and after a caught exception.
            // Callers are expected to read Success, Log and the other fields from it instead of
            // catching exceptions.
            ConvertCineRet c = new ConvertCineRet(Support.EmbeddedData.ReadInt32(22608) != 0); // Conversion Return.

            // Exceptions from the conversion steps end in the log and in Success = false rather
            // than reaching the caller. This lets the cleanup step after the catch always run.
            try
            {
                // Load the DICOM file.
                var dicom = Dicom.DicomFile.Open(strDICOMFile, Dicom.FileReadOption.ReadAll);

                // Update the converter object with the success of the load process.
                c.Success = (!dicom.IsPartial ? 1 : 0) == Support.EmbeddedData.ReadInt32(22616);

                // Success of the load process is unsuccessful.
                if (!c.Success)
                {
                    // Indicate in the log that the load process failed.
                    string str = Support.StringResources.ReadString(70152);
                    // This return comes before the output file is opened, so no file is created or
                    // deleted for an unreadable header.
                    c.Log.Add(str);

                    // Return the failure result.
                    return c;
                }

                // Get the bit depth of the image.
                c.Blacklist = GetBitDepth(dicom);

                // Check whether the bit depth is the supported one.
                c.Success = (int)c.Blacklist == Support.EmbeddedData.ReadInt32(22620);

                // If the loading of the bit depth was unsuccessful.
                if (!c.Success)
                {
                    // Indicate in the log that the loading of the bit depth failed.
                    string str = string.Concat(Support.StringResources.ReadString(70227), c.Blacklist.ToString());
                    // The rejected bit depth value is appended to the message, so the log shows
                    // what the file contained.
                    c.Log.Add(str);

                    // Return the failure result.
                    return c;
                }

                // Get the fallback state of the image.
                c.Fallback = MediaUtilsFoDICOM.IsFallbackDicom(dicom);

                // If the fallback state of the image is qualified.
                if ((int)c.Fallback == Support.EmbeddedData.ReadInt32(22624))
                {
                    // Load the xray cine as a bitmap.
                    Bitmap bmp = MediaUtils.RenderDicomImage(strDICOMFile, out c.Blacklist, out c.Fallback, Support.EmbeddedData.ReadInt32(22628));

                    // Make sure the bitmap was not null.
                    if (bmp == null)
                    {
                        // If the loading of the DICOM file was unsuccessful.
                        if ((int)c.Fallback == Support.EmbeddedData.ReadInt32(22632))
                        {
                            // Set the state of the fallback DICOM to not qualified.
                            c.Fallback = (FallbackDicom)Support.EmbeddedData.ReadInt32(22636);
                        }
                    }

                    // If the bitmap was not null.
                    if (bmp != null)
                    {
                        // Dispose of the bitmap.
                        bmp.Dispose();
                    }
                }

                // Set the success of the conversion process from the fallback state.
                c.Success = (int)c.Fallback == Support.EmbeddedData.ReadInt32(22640);

                // If the conversion process was unsuccessful.
                if (!c.Success)
                {
                    // Return the conversion return object.
                    return c;
                }

                // Instantiate a new AVI Writer object from the destination file.
                using (SharpAvi.Output.AviWriter writer = new SharpAvi.Output.AviWriter(strOutputAVI))
                {
                    // Initialize the frame time of the images.
                    decimal dbFrameRate = decimal.Zero;

                    // Create a string for the frame time.
                    string strFrameRate = string.Empty;

                    // If the frame time exists in the data set.
                    if (dicom.Dataset.Contains(Dicom.DicomTag.FrameTime))
                    {
                        // If the frame time could not be read as a single value.
                        if (!dicom.Dataset.TryGetSingleValue<string>(Dicom.DicomTag.FrameTime, out strFrameRate))
                        {
                            // Set the string of the frame time to the empty string.
                            strFrameRate = string.Empty;
                        }

                        // If the frame time string is not the empty string.
                        if (!string.IsNullOrEmpty(strFrameRate))
                        {
                            // If the frame time string could not be read as a number.
                            if (!decimal.TryParse(strFrameRate, NumberStyles.Number, CultureInfo.InvariantCulture, out dbFrameRate))
                            {
                                // Reset the frame time.
                                dbFrameRate = decimal.Zero;
                            }
                        }
                    }

                    // If a frame time was read.
                    if (dbFrameRate != decimal.Zero)
                    {
                        // Derive the frame rate from the frame time.
                        writer.FramesPerSecond = (decimal)Support.EmbeddedData.ReadDouble(22644) / dbFrameRate;
                    }
                    else
                    {
                        // Initialize the cine rate.
                        int iCineRate = Support.EmbeddedData.ReadInt32(22652);

                        // If the dicom data set contains the value of the cine rate.
                        if (dicom.Dataset.Contains(Dicom.DicomTag.CineRate))
                        {
                            // If the cine rate of the image fails to be read properly.
                            if (!dicom.Dataset.TryGetSingleValue<int>(Dicom.DicomTag.CineRate, out iCineRate))
                            {
                                // A CineRate tag that is present but unreadable falls back to the
                                // table value. Only a rate above the threshold is used. Anything
                                // else, including a missing tag, gives the fixed default rate.
                                iCineRate = Support.EmbeddedData.ReadInt32(22656);
                            }
                        }

                        // If the cine rate is valid.
                        if (iCineRate > Support.EmbeddedData.ReadInt32(22660))
                        {
                            // Use the cine rate as the frame rate in the .AVI.
                            writer.FramesPerSecond = iCineRate;
                        }
                        else
                        {
                            // Use the default frame rate.
                            writer.FramesPerSecond = new decimal(Support.EmbeddedData.ReadInt32(22664));
                        }
                    }

                    // Set the flag to generate indexes the conventional way.
                    writer.EmitIndex1 = Support.EmbeddedData.ReadInt32(22668) != 0;

                    // Specify the initial frame size and bit count per pixel of the images.
                    SharpAvi.Output.IAviVideoStream stream = writer.AddVideoStream(Support.EmbeddedData.ReadInt32(22672), Support.EmbeddedData.ReadInt32(22676), (SharpAvi.BitsPerPixel)Support.EmbeddedData.ReadInt32(22680));

                    // Set the codec id of the images.
                    stream.Codec = SharpAvi.CodecIds.Uncompressed;

                    // Set the bits per pixel of the images.
                    stream.BitsPerPixel = (SharpAvi.BitsPerPixel)Support.EmbeddedData.ReadInt32(22684);

                    // Initialize the number of frames.
                    int iNumberOfFrames = Support.EmbeddedData.ReadInt32(22688);

                    // Initialize the number of samples per pixel.
                    int iNumberSamplesPerPixel = Support.EmbeddedData.ReadInt32(22692);

                    // Create a string for the photometric interpretation.
                    string strPhotometricInterpretation = string.Empty;

                    // Create a string for the transfer syntax uid.
                    string strTransferSyntaxUID = string.Empty;

                    // If the DICOM data set contains the pixel data.
                    if (dicom.Dataset.Contains(Dicom.DicomTag.PixelData))
                    {
                        // If the dicom contains the value of the transfer syntax uid.
                        if (dicom.Dataset.Contains(Dicom.DicomTag.TransferSyntaxUID))
                        {
                            // If the dicom could get the transfer syntax uid.
                            if (dicom.Dataset.TryGetString(Dicom.DicomTag.TransferSyntaxUID, out strTransferSyntaxUID))
                            {
                                // Record the transfer syntax uid in the log.
                                c.Log.Add(string.Concat(Dicom.DicomTag.TransferSyntaxUID.ToString(), Support.StringResources.ReadString(821), strTransferSyntaxUID));
                            }
                            else
                            {
                                // Record a message of the failure to get the transfer syntax uid in the log.
                                c.Log.Add(string.Concat(Support.StringResources.ReadString(73934), Dicom.DicomTag.TransferSyntaxUID.ToString()));
                            }
                        }

                        // If the DICOM contains the number of frames value.
                        if (dicom.Dataset.Contains(Dicom.DicomTag.NumberOfFrames))
                        {
                            // If the value of the number of frames was successfully gotten from the DICOM.
                            if (dicom.Dataset.TryGetSingleValue<int>(Dicom.DicomTag.NumberOfFrames, out iNumberOfFrames))
                            {
                                // If the option to display progress is true.
                                if (m_ShowProgress)
                                {
                                    // Set the progress bar max value to the number of frames.
                                    m_Tools.SetProgressBarMax(iNumberOfFrames);
                                }

                                // Record a message of the number of frames in the log.
                                c.Log.Add(string.Concat(Dicom.DicomTag.NumberOfFrames.ToString(), Support.StringResources.ReadString(821), iNumberOfFrames.ToString()));
                            }
                            else
                            {
                                // Update the conversion return success flag to false.
                                c.Success = false;

                                // Record a message of the failure to get the number of frames in the log.
                                c.Log.Add(string.Concat(Support.StringResources.ReadString(73934), Dicom.DicomTag.NumberOfFrames.ToString()));
                            }
                        }

                        // If the DICOM contains the samples per pixel value.
                        if (dicom.Dataset.Contains(Dicom.DicomTag.SamplesPerPixel))
                        {
                            // If the value of the number of samples per pixel was successfully gotten from the DICOM.
                            if (dicom.Dataset.TryGetSingleValue<int>(Dicom.DicomTag.SamplesPerPixel, out iNumberSamplesPerPixel))
                            {
                                // Record a message of the number of samples per pixel in the log.
                                c.Log.Add(string.Concat(Dicom.DicomTag.SamplesPerPixel.ToString(), Support.StringResources.ReadString(821), iNumberSamplesPerPixel.ToString()));
                            }
                            else
                            {
                                // Record a message of the failure to get the number of samples per pixel in the log.
                                c.Log.Add(string.Concat(Support.StringResources.ReadString(73934), Dicom.DicomTag.SamplesPerPixel.ToString()));
                            }
                        }

                        // If the DICOM contains the photometric interpretation value.
                        if (dicom.Dataset.Contains(Dicom.DicomTag.PhotometricInterpretation))
                        {
                            // If the value of the photometric interpretation was successfully gotten from the DICOM.
                            if (dicom.Dataset.TryGetSingleValue<string>(Dicom.DicomTag.PhotometricInterpretation, out strPhotometricInterpretation))
                            {
                                // Record a message of the photometric interpretation in the log.
                                c.Log.Add(string.Concat(Dicom.DicomTag.PhotometricInterpretation.ToString(), Support.StringResources.ReadString(821), strPhotometricInterpretation));
                            }
                            else
                            {
                                // Record a message of the failure to get the photometric interpretation in the log.
                                c.Log.Add(string.Concat(Support.StringResources.ReadString(73934), Dicom.DicomTag.PhotometricInterpretation.ToString()));
                            }
                        }
                    }
                    else
                    {
                        // Update the conversion return success flag to false.
                        c.Success = false;

                        // Create an information issue in the log.
                        string strMessage = Support.StringResources.ReadString(70705);

                        // Record the error in the log.
                        c.Log.Add(strMessage);
                    }

                    // Create a size f from the width & the height of the images.
                    SizeF fWH = new SizeF(Support.EmbeddedData.ReadSingle(22704), Support.EmbeddedData.ReadSingle(22708));

                    // Create the maximum size of the images.
                    Size szWH = new Size(Support.EmbeddedData.ReadInt32(22712), Support.EmbeddedData.ReadInt32(22716));

                    // Create a destination size from the width & height of the desired destination.
                    Size szDest = new Size(Support.EmbeddedData.ReadInt32(22720), Support.EmbeddedData.ReadInt32(22724));

                    // Create a DICOM image.
                    Dicom.Imaging.DicomImage dicomXray = null;

                    // If the conversion return success flag is true.
                    if (c.Success)
                    {
                        // Create a DICOM image from the file.
                        dicomXray = new Dicom.Imaging.DicomImage(strDICOMFile, Support.EmbeddedData.ReadInt32(22728));

                        // Create the buffer of the decoded frames.
                        decodedFrames = new Bitmap[iNumberOfFrames];

                        // If the size of the images is not known yet.
                        if (fWH.Width == Support.EmbeddedData.ReadSingle(22732) || fWH.Height == Support.EmbeddedData.ReadSingle(22736))
                        {
                            // Take the size from the DICOM image.
                            fWH.Width = dicomXray.Width;
                            // The width and height are compared with the table markers by exact
                            // float equality. The image size replaces both only when either one
                            // still equals its marker.
                            fWH.Height = dicomXray.Height;
                        }

                        // If the horizontal or the vertical size is greater than the maximum width or height.
                        if (fWH.Width > szWH.Width || fWH.Height > szWH.Height)
                        {
                            // Create a temporary size.
                            Size szTemp;

                            // If the horizontal size or the vertical size exceeds the limits.
                            if (fWH.Width > Support.EmbeddedData.ReadSingle(22740) || fWH.Height > Support.EmbeddedData.ReadSingle(22744))
                            {
                                // Use the fixed size.
                                szTemp = new Size(Support.EmbeddedData.ReadInt32(22748), Support.EmbeddedData.ReadInt32(22752));
                            }
                            else
                            {
                                // Otherwise, use the maximum size.
                                szTemp = new Size(szWH.Width, szWH.Height);
                            }

                            // Set the destination size to the temporary size.
                            szDest.Width = szTemp.Width;
                            // An image above the maximum size gets either the fixed size, when it
                            // also exceeds the hard limits, or the maximum size. The destination
                            // never takes the image size directly.
                            szDest.Height = szTemp.Height;
                        }
                        else
                        {
                            // Set the destination size to the maximum size.
                            szDest.Width = szWH.Width;
                            // An image within the maximum size also uses the maximum size as the
                            // destination. If c.Success is false, szDest keeps its initial values,
                            // but the frame loop then does not run.
                            szDest.Height = szWH.Height;
                        }
                    }

                    // Initialize the first frame of the next batch.
                    int iNextFrame = Support.EmbeddedData.ReadInt32(22756);

                    // Initialize the number of frames written.
                    int i = Support.EmbeddedData.ReadInt32(22760);

                    // Initialize the maximum batch size.
                    int iBatchSize = (m_FrameBatchSize <= Support.EmbeddedData.ReadInt32(22764)) ? Environment.ProcessorCount : m_FrameBatchSize;

                    // Initialize the size of the outer batch.
                    int iOuterBatch = Support.EmbeddedData.ReadInt32(22768);

                    // Initialize the first frame of the outer batch.
                    int iOuterLoopBeg = Support.EmbeddedData.ReadInt32(22772);

                    // Initialize the frame limit of the outer batch.
                    int iOuterLoopLim = Support.EmbeddedData.ReadInt32(22776);

                    // Initialize the size of the read-ahead batch.
                    int iSmallBatch = Support.EmbeddedData.ReadInt32(22780);

                    // Initialize the first frame of the read-ahead batch.
                    int iSmallLoopBeg = Support.EmbeddedData.ReadInt32(22784);

                    // Initialize the frame limit of the read-ahead batch.
                    int iSmallLoopLim = Support.EmbeddedData.ReadInt32(22788);

                    // Create a Boolean telling whether the read-ahead batch is processed.
                    bool bOutLoop = Support.EmbeddedData.ReadInt32(22792) != 0;

                    // Create a Boolean telling whether the last batch was reached.
                    bool bBreak = Support.EmbeddedData.ReadInt32(22796) != 0;

                    // Initialize the length of a line.
                    int length = Support.EmbeddedData.ReadInt32(22800);

                    // Initialize the size of a frame.
                    int stride = Support.EmbeddedData.ReadInt32(22804);

                    // Declare an uninitialized byte array object to store image data.
                    byte[] barr = null;

                    // Create an uninitialized bitmap.
                    Bitmap bmp = null;

                    // Create a data from an uninitialized bitmap.
                    BitmapData bmp_data = null;

                    // Loop through the frames of the images.
                    while (c.Success && i < iNumberOfFrames)
                    {
                        // If the outer loop flag is true.
                        if (bOutLoop)
                        {
                            // Wait for the read-ahead thread.
                            convertThread.Join();

                            // Release the read-ahead thread.
                            convertThread = null;

                            // Continue after the read-ahead batch.
                            iNextFrame = iSmallLoopLim;

                            // Set the batch size to the number of remaining frames.
                            iOuterBatch = iNumberOfFrames - iNextFrame;

                            // If the batch size is greater than the maximum batch size.
                            if (iOuterBatch > iBatchSize)
                            {
                                // Limit the batch size.
                                iOuterBatch = iBatchSize;
                            }
                            else
                            {
                                // Got to the last frame, so don't do a read-ahead beyond it.
                                bBreak = Support.EmbeddedData.ReadInt32(22808) != 0;
                            }

                            // Set the first frame of the outer batch.
                            iOuterLoopBeg = iNextFrame;
                        }

                        // If this is the first batch.
                        if (iNextFrame == 0)
                        {
                            // Set the batch size to the number of remaining frames.
                            iOuterBatch = iNumberOfFrames - iOuterLoopBeg;

                            // If the batch size is greater than the maximum batch size.
                            if (iOuterBatch > iBatchSize)
                            {
                                // Limit the batch size.
                                iOuterBatch = iBatchSize;
                            }
                            else
                            {
                                // Got to the last frame, so don't do a read-ahead beyond it.
                                bBreak = Support.EmbeddedData.ReadInt32(22812) != 0;
                            }
                        }

                        // Set the frame limit of the outer batch.
                        iOuterLoopLim = iOuterLoopBeg + iOuterBatch;

                        // Declare the information of the outer batch.
                        DicomImageInfo avi = new DicomImageInfo();

                        // Set the kind of the batch.
                        avi.Mode = (BatchKind)Support.EmbeddedData.ReadInt32(22816);

                        // Set the first frame.
                        avi.Width = iOuterLoopBeg;

                        // Set the frame limit.
                        avi.Height = iOuterLoopLim;

                        // Set the path of the DICOM file.
                        avi.Path = strDICOMFile;

                        // Set the DICOM file.
                        avi.File = dicom;

                        // Set the DICOM image.
                        avi.Image = dicomXray;

                        // Set the destination size of the images.
                        avi.OriginalSize = szDest;

                        // Set the maximum size of the images.
                        avi.DisplaySize = szWH;

                        // Set whether or not the image is anonymous.
                        avi.IsCompressed = bAnonymous;

                        // Set whether or not the image is flipped.
                        avi.DeleteSource = bFlipRotate;

                        // Set whether or not the image is cropped.
                        avi.IsValid = bCrop;

                        // A later pass without the outer loop flag joins the outer thread that the
                        // previous pass started, and an empty outer batch gets no thread.
                        if ((bOutLoop && iOuterBatch > 0) || iNextFrame == 0)
                        {
                            // Create the thread that decodes the outer batch.
                            Thread threadOuter = new Thread(new ParameterizedThreadStart(ProcessFramesParallel));
                            // Whether this is a background thread comes from the table. A background
                            // thread does not keep the process alive if the process ends while the
                            // batch is still decoding.
                            threadOuter.IsBackground = Support.EmbeddedData.ReadInt32(22820) != 0;
                            // The outer decode thread is stored in the decodeThread member rather than
                            // in a local. The join and the reset to null below go through this member.
                            decodeThread = threadOuter;

                            // Start the thread and pass in the batch information.
                            decodeThread.Start(avi);
                        }

                        // If the outer loop flag is not true.
                        if (!bOutLoop)
                        {
                            // Wait for the decode thread.
                            decodeThread.Join();

                            // Release the decode thread.
                            decodeThread = null;

                            // Continue after the outer batch.
                            iNextFrame = iOuterLoopLim;
                        }

                        // If the read-ahead batch is to be started.
                        if (!bOutLoop && !bBreak)
                        {
                            // Set the batch size to the number of remaining frames.
                            iSmallBatch = iNumberOfFrames - iNextFrame;

                            // If the batch size is greater than the maximum batch size.
                            if (iSmallBatch > iBatchSize)
                            {
                                // Limit the batch size.
                                iSmallBatch = iBatchSize;
                            }
                            else
                            {
                                // Got to the last frame, so don't do a read-ahead beyond it.
                                bBreak = Support.EmbeddedData.ReadInt32(22824) != 0;
                            }

                            // Set the first frame of the read-ahead batch.
                            iSmallLoopBeg = iNextFrame;

                            // Set the frame limit of the read-ahead batch.
                            iSmallLoopLim = iSmallLoopBeg + iSmallBatch;

                            // Declare the information of the read-ahead batch.
                            DicomImageInfo avix = new DicomImageInfo();

                            // Set the kind of the batch.
                            avix.Mode = (BatchKind)Support.EmbeddedData.ReadInt32(22828);

                            // Set the first frame.
                            avix.Width = iSmallLoopBeg;

                            // Set the frame limit.
                            avix.Height = iSmallLoopLim;

                            // Set the path of the DICOM file.
                            avix.Path = strDICOMFile;

                            // Set the DICOM file.
                            avix.File = dicom;

                            // The read-ahead batch gets no DICOM image.
                            avix.Image = null;

                            // Set the destination size of the images.
                            avix.OriginalSize = szDest;

                            // Set the maximum size of the images.
                            avix.DisplaySize = szWH;

                            // Set whether or not the image is anonymous.
                            avix.IsCompressed = bAnonymous;

                            // Set whether or not the image is flipped.
                            avix.DeleteSource = bFlipRotate;

                            // Set whether or not the image is cropped.
                            avix.IsValid = bCrop;

                            // Create the thread that decodes the read-ahead batch.
                            Thread threadSmall = new Thread(new ParameterizedThreadStart(ProcessFramesParallel));
                            // Same rule as for the outer thread: the background flag is read from
                            // the table. This thread is joined at the top of a later pass, not
                            // here.
                            threadSmall.IsBackground = Support.EmbeddedData.ReadInt32(22832) != 0;
                            // The read-ahead thread is kept in convertThread so the next pass can
                            // join it when bOutLoop is set. It is started only when bBreak is
                            // still false. Once bBreak is set, the loop exits after the pass that
                            // writes the last frame.
                            convertThread = threadSmall;

                            // Start the thread and pass in the batch information.
                            convertThread.Start(avix);
                        }

                        // Declare the range of frames to write.
                        int iLoopBeg;
                        // The range written in this pass belongs to a batch whose decode thread
                        // has already been joined. When bOutLoop is set, that is the read-ahead
                        // batch joined at the top of the pass; otherwise it is the outer batch
                        // joined above. The thread started in this pass fills a range that begins
                        // where the written range ends, so the two never use the same slots of
                        // decodedFrames.
                        int iLoopLim;

                        // If the outer loop flag is true.
                        if (bOutLoop)
                        {
                            // Write the read-ahead batch.
                            iLoopBeg = iSmallLoopBeg;
                            // The read-ahead range is the one recorded when its thread was
                            // started. iSmallLoopBeg and iSmallLoopLim change only when a
                            // read-ahead thread starts, so they still match the thread joined at
                            // the top of this pass.
                            iLoopLim = iSmallLoopLim;
                        }
                        else
                        {
                            // Write the outer batch.
                            iLoopBeg = iOuterLoopBeg;
                            // The outer range comes from iOuterLoopBeg and iOuterBatch as computed
                            // at the top of this pass, and its thread has been joined above.
                            iLoopLim = iOuterLoopLim;
                        }

                        // Remember the number of frames written so far.
                        int PreCount = i;

                        // Loop through the frames of the batch.
                        for (int j = iLoopBeg; j < iLoopLim; j++)
                        {
                            // Each frame has its own try, so an exception in one frame is logged
                            // and clears c.Success without leaving the for loop. The for loop does
                            // not test c.Success, so the later frames of the same batch are still
                            // copied out of decodedFrames and disposed. The write step below skips
                            // them, and the while loop ends after this batch. A null slot is
                            // skipped without counting it in i, and the finally block still runs
                            // for it.
                            try
                            {
                                // If the current decoded frame is null.
                                if (decodedFrames[j] == null)
                                {
                                    // Continue to the next frame.
                                    continue;
                                }

                                // Copy the current decoded frame.
                                bmp = new Bitmap(decodedFrames[j]);

                                // Dispose of the decoded frame.
                                decodedFrames[j].Dispose();

                                // Release the decoded frame.
                                decodedFrames[j] = null;

                                // If the frame buffer was not created yet.
                                if (barr == null)
                                {
                                    // Set the length of a line.
                                    length = bmp.Width * Support.EmbeddedData.ReadInt32(22836);

                                    // Set the size of a frame.
                                    stride = length * bmp.Height;

                                    // Create the frame buffer.
                                    barr = new byte[stride];

                                    // Set the dimensions of the video stream.
                                    stream.Width = bmp.Width;
                                    // The frame buffer and the stream dimensions are set once,
                                    // from the first frame that is written. Every later frame is
                                    // copied into the same barr, and the whole barr is written
                                    // each time, so later frames are expected to have the same
                                    // width and height. length is the byte count of one output
                                    // line and stride is length times the height. The stream
                                    // dimensions are set here, before the first WriteFrame call.
                                    stream.Height = bmp.Height;
                                }

                                // Lock the bitmaps data to system memory.
                                bmp_data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), (ImageLockMode)Support.EmbeddedData.ReadInt32(22848), (PixelFormat)Support.EmbeddedData.ReadInt32(22852));

                                // Get the number of bytes per pixel.
                                int nPixRow = bmp_data.Stride / bmp_data.Width;

                                // If the stride of the bitmap data is not the length.
                                if (bmp_data.Stride != length)
                                {
                                    // If the length plus one pixel equals the stride of the bitmap data.
                                    if (length + nPixRow == bmp_data.Stride)
                                    {
                                        // Add the pixel to the length.
                                        length += nPixRow;
                                    }
                                }

                                // If the stride of the bitmap data is not the length.
                                if (bmp_data.Stride != length)
                                {
                                    // Get the size of the bitmap data.
                                    int nStride = bmp_data.Stride * bmp_data.Height;

                                    // Get the bitmap data scan 0.
                                    IntPtr Ptr = bmp_data.Scan0;

                                    // Initialize the read offset.
                                    int j2 = Support.EmbeddedData.ReadInt32(22856);

                                    // Initialize the write offset into the frame buffer.
                                    int k = Support.EmbeddedData.ReadInt32(22860);

                                    // Create a byte array to store a line of the bitmap.
                                    byte[] Discard_Me = new byte[bmp_data.Stride];

                                    // Create a byte array to store a converted line.
                                    byte[] Address = new byte[length];

                                    // Loop through the lines.
                                    while (c.Success && j2 < nStride)
                                    {
                                        // Copy the line from the bitmap into the byte array.
                                        Marshal.Copy(Ptr, Discard_Me, Support.EmbeddedData.ReadInt32(22864), bmp_data.Stride);

                                        // Initialize the write offset into the line.
                                        int k2 = Support.EmbeddedData.ReadInt32(22868);

                                        // nPixRow is Stride / Width in integer division, so row
                                        // padding is rounded away. For example, a width of 100
                                        // with a stride of 400 gives 4, and a width of 101 with a
                                        // stride of 304 also gives 3 rather than a fraction. This
                                        // per-row path runs only when the bitmap stride still
                                        // differs from length. Otherwise the whole bitmap is
                                        // copied in one call below. Any byte count not handled by
                                        // one of the branches fails the conversion and logs the
                                        // count, the stride and the line length.
                                        if (nPixRow == Support.EmbeddedData.ReadInt32(22872))
                                        {
                                            // iSrc is the read offset inside the copied row
                                            // Discard_Me, and k2 is the write offset inside
                                            // Address. The pixel loop stops at whichever runs out
                                            // first: the source row, including its padding, or the
                                            // output line length.
                                            int iSrc = Support.EmbeddedData.ReadInt32(22876);

                                            // Loop through the line, pixel by pixel.
                                            while (iSrc < bmp_data.Stride && k2 < length)
                                            {
                                                // Count the bytes copied.
                                                int bCycle = Support.EmbeddedData.ReadInt32(22880);

                                                // Copy the byte to the line.
                                                Address[k2] = Discard_Me[iSrc];

                                                // Bump the cycle.
                                                bCycle += Support.EmbeddedData.ReadInt32(22884);

                                                // If the next byte is inside the line.
                                                if (iSrc + Support.EmbeddedData.ReadInt32(22888) < bmp_data.Stride)
                                                {
                                                    // Copy the byte to the line.
                                                    Address[k2 + Support.EmbeddedData.ReadInt32(22892)] = Discard_Me[iSrc + Support.EmbeddedData.ReadInt32(22896)];

                                                    // Bump the cycle.
                                                    bCycle += Support.EmbeddedData.ReadInt32(22900);
                                                }

                                                // If the next byte is inside the line.
                                                if (iSrc + Support.EmbeddedData.ReadInt32(22904) < bmp_data.Stride)
                                                {
                                                    // Copy the byte to the line.
                                                    Address[k2 + Support.EmbeddedData.ReadInt32(22908)] = Discard_Me[iSrc + Support.EmbeddedData.ReadInt32(22912)];

                                                    // Bump the cycle.
                                                    bCycle += Support.EmbeddedData.ReadInt32(22916);
                                                }

                                                // Bump the write offset.
                                                k2 += bCycle;

                                                // Go to the next pixel.
                                                iSrc += nPixRow;
                                            }
                                        }
                                        else if (nPixRow == Support.EmbeddedData.ReadInt32(22920))
                                        {
                                            // Only pixels whose last read byte lies inside the
                                            // source row are copied. A partial pixel in the row
                                            // padding is skipped without advancing k2, so the
                                            // output line is not shifted by it.
                                            int iSrc = Support.EmbeddedData.ReadInt32(22924);

                                            // Loop through the line, pixel by pixel.
                                            while (iSrc < bmp_data.Stride && k2 < length)
                                            {
                                                // If the pixel is inside the line.
                                                if (iSrc + Support.EmbeddedData.ReadInt32(22928) < bmp_data.Stride)
                                                {
                                                    // Copy the bytes to the line.
                                                    Address[k2] = Discard_Me[iSrc + Support.EmbeddedData.ReadInt32(22932)];
                                                    // All three output bytes are taken from inside the
                                                    // same source pixel. Source bytes at other offsets
                                                    // within the pixel are not copied.
                                                    Address[k2 + Support.EmbeddedData.ReadInt32(22936)] = Discard_Me[iSrc + Support.EmbeddedData.ReadInt32(22940)];
                                                    Address[k2 + Support.EmbeddedData.ReadInt32(22944)] = Discard_Me[iSrc + Support.EmbeddedData.ReadInt32(22948)];

                                                    // Bump the write offset.
                                                    k2 += Support.EmbeddedData.ReadInt32(22952);
                                                }

                                                // Go to the next pixel.
                                                iSrc += nPixRow;
                                            }
                                        }
                                        else if (nPixRow == Support.EmbeddedData.ReadInt32(22956))
                                        {
                                            // Each source pixel holds a single byte. That byte is
                                            // written to every output position of the pixel, so
                                            // the output channels of a pixel are always equal.
                                            int iSrc = Support.EmbeddedData.ReadInt32(22960);

                                            // Loop through the line, pixel by pixel.
                                            while (iSrc < bmp_data.Stride && k2 < length)
                                            {
                                                // Copy the byte to each channel of the line.
                                                Address[k2] = Discard_Me[iSrc];
                                                // These are the same source byte written at the
                                                // other output offsets. k2 then moves by the table
                                                // step to the next output pixel.
                                                Address[k2 + Support.EmbeddedData.ReadInt32(22964)] = Discard_Me[iSrc];
                                                Address[k2 + Support.EmbeddedData.ReadInt32(22968)] = Discard_Me[iSrc];

                                                // Bump the write offset.
                                                k2 += Support.EmbeddedData.ReadInt32(22972);

                                                // Go to the next pixel.
                                                iSrc += nPixRow;
                                            }
                                        }
                                        else
                                        {
                                            // Update the success of the conversion to false.
                                            c.Success = false;

                                            // Record the error in the log.
                                            c.Log.Add(string.Concat(new string[] { Support.StringResources.ReadString(70891), nPixRow.ToString(), Support.StringResources.ReadString(73965), bmp_data.Stride.ToString(), Support.StringResources.ReadString(73998), length.ToString() }));
                                        }

                                        // If the conversion of the line was successful.
                                        if (c.Success)
                                        {
                                            // Copy the line into the frame buffer.
                                            Buffer.BlockCopy(Address, Support.EmbeddedData.ReadInt32(23008), barr, k, length);

                                            // Update the write offset by the length.
                                            k += length;

                                            // Update the read offset by the stride of the bitmap data.
                                            j2 += bmp_data.Stride;

                                            // Update the pointer by the stride of the bitmap data.
                                            Ptr = IntPtr.Add(Ptr, bmp_data.Stride);
                                        }
                                    }
                                }
                                else
                                {
                                    // Copy the whole bitmap into the frame buffer.
                                    Marshal.Copy(bmp_data.Scan0, barr, Support.EmbeddedData.ReadInt32(23012), stride);
                                }

                                // If the conversion was successful.
                                if (c.Success)
                                {
                                    // Write the frame to the AVI file.
                                    stream.WriteFrame(Support.EmbeddedData.ReadInt32(23016) != 0, barr, Support.EmbeddedData.ReadInt32(23020), barr.Length);

                                    // Count the frame.
                                    i++;

                                    // If the progress display flag is true.
                                    if (m_ShowProgress)
                                    {
                                        // Bump the progress.
                                        m_Tools.StepProgressBar();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Update the success of the conversion to false.
                                c.Success = false;
                                // The exception details are appended to the message so the log
                                // shows which frame step failed. The bitmap is still unlocked and
                                // disposed in the finally block.
                                string str = string.Concat(Support.StringResources.ReadString(71006), StringHelpers.GetExceptionDetailsString(ex));

                                // Record the error in the log.
                                c.Log.Add(str);
                            }
                            finally
                            {
                                // If the bitmap is not null and the bitmap data is not null.
                                if (bmp != null && bmp_data != null)
                                {
                                    // Unlock the bitmap from system memory.
                                    bmp.UnlockBits(bmp_data);

                                    // Dispose of the bitmap.
                                    bmp.Dispose();

                                    // Release the bitmap data.
                                    bmp_data = null;

                                    // Release the bitmap.
                                    bmp = null;
                                }
                            }
                        }

                        // If no frame of the batch was written.
                        if (i == PreCount)
                        {
                            // Update the success of the conversion to false.
                            c.Success = false;

                            // Record the error in the log.
                            c.Log.Add(Support.StringResources.ReadString(71770));
                        }

                        // Collect the garbage.
                        GC.Collect(Support.EmbeddedData.ReadInt32(23040), (GCCollectionMode)Support.EmbeddedData.ReadInt32(23044));

                        // If the last batch was reached and its frames were written.
                        if (bBreak && iLoopLim >= iNumberOfFrames)
                        {
                            // Break out of the loop.
                            break;
                        }

                        // Update the outer loop flag.
                        bOutLoop = (bOutLoop ? 1 : 0) == Support.EmbeddedData.ReadInt32(23048);
                    }

                    // If the frames were successfully written.
                    if (c.Success)
                    {
                        // Get the number of frames.
                        decimal dbFrames = i + Support.EmbeddedData.ReadInt32(23052);

                        // Set the duration from the number of frames and the frame rate.
                        c.Duration = (int)decimal.ToDouble(dbFrames / writer.FramesPerSecond);
                    }

                    // Finish the AVI file.
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                // Update the success of the conversion to false.
                c.Success = false;
                // This catch covers opening the file, reading the tags, creating the writer and
                // everything not caught per frame. Because the using block disposes the writer
                // first, the output file is closed by the time the delete step below runs.
                string str = string.Concat(Support.StringResources.ReadString(71079), StringHelpers.GetExceptionDetailsString(ex));

                // Record the error in the log.
                c.Log.Add(str);
            }

            // If the conversion was unsuccessful.
            if (!c.Success)
            {
                // The output is removed whenever Success is false, including failures that
                // happened after frames were written, so a failed call never leaves a partial AVI
                // at strOutputAVI. The early returns happen before the AviWriter is created, so
                // this method has written nothing for them. A failure to delete is logged rather
                // than thrown, so the caller always gets c back.
                try
                {
                    // If the appointed AVI file exists on disk.
                    if (File.Exists(strOutputAVI))
                    {
                        // Delete the appointed AVI file.
                        File.Delete(strOutputAVI);
                    }
                }
                catch (Exception ex)
                {
                    // Create an error issue in the log.
                    string strMessage = string.Concat(Support.StringResources.ReadString(71122), strOutputAVI, Support.StringResources.ReadString(821), StringHelpers.GetExceptionDetailsString(ex));

                    // Record the error in the log.
                    c.Log.Add(strMessage);
                }
            }

            // Return the conversion return object.
            return c;
        }
    }
}
