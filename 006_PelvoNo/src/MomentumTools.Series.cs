/*
 * Turns the DICOM files of one series into outputs chosen by an ImageProcessMode. It first lists
 * the source files and settles the output folder and base name, then runs one switch branch. Each
 * branch appends what it made to FileList, and success is derived afterwards from that list being
 * non-empty. The cloud upload branch sets success itself and returns early. Any exception turns
 * the whole call into a failure carrying the exception's details, while entries already added stay
 * in FileList. Some branches also change shared instance state: the image list and sort flag, cine
 * durations in the database, and thumbnail notifications.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dicom;
using PelvoNo.Media;

namespace PelvoNo
{
    public partial class MomentumTools
    {
        /// <summary>
        /// The work of ProcessDICOMSeries on the DICOM files of a series (its folder under the
        /// image or archive path, in name order). Files made for each image go beside it
        /// (thumbnails, cine videos); the others go to strOutputFile: a file, or a folder (the
        /// temporary folder when empty) where they are named after the series. FileList holds
        /// what was made (the instance UIDs, or the sorted images), StudyPath the study's folder.
        /// </summary>
        public async Task<ProcessDICOMSeriesRet> ProcessDICOMSeriesAsync(string strSerID, ImageProcessMode iMode, string strOutputFile, ImageFormat outputFormat,
            bool bViewingArchive = false, bool bAutomaticExport = false, int iMaxFileSize = 0)
        {
            var ret = new ProcessDICOMSeriesRet(false);
            // StudyPath is simply the parent folder of the series folder. The cloud upload branch
            // builds its object keys from it.
            string strSeriesPath = GetPathToSeries(strSerID, bViewingArchive);
            ret.StudyPath = Path.GetDirectoryName(strSeriesPath);
            // Decrypt mode reads ciphertext files; every other mode reads plain DICOM files.
            string strPattern = iMode == ImageProcessMode.Decrypt ? "*.enc" : "*.dcm";
            // Ordinal name order puts "IM10" before "IM2". A missing folder gives an empty list
            // and the early failure below.
            List<string> files = Directory.Exists(strSeriesPath) ? Directory.GetFiles(strSeriesPath, strPattern).OrderBy(f => f, StringComparer.Ordinal).ToList() : new List<string>();
            if (files.Count == 0)
            {
                ret.RetStr = "No DICOM files in " + strSeriesPath;
                return ret;
            }

            outputFormat = outputFormat ?? ImageFormat.Jpeg;
            // The output is treated as a folder when it is empty, an existing directory, or a path
            // without an extension. For example, "C:\out\series" is a folder and "C:\out\a.jpg" is
            // a file with base name "a".
            bool bToFolder = string.IsNullOrEmpty(strOutputFile) || Directory.Exists(strOutputFile) || string.IsNullOrEmpty(Path.GetExtension(strOutputFile));
            string strFolder = string.IsNullOrEmpty(strOutputFile) ? m_TempDir : bToFolder ? strOutputFile : Path.GetDirectoryName(strOutputFile);
            string strBase = bToFolder ? Path.GetFileName(strSeriesPath) : Path.GetFileNameWithoutExtension(strOutputFile);
            // The target path for modes that make one output: base name plus extension inside the
            // folder, or the given file path unchanged.
            Func<string, string> single = ext => bToFolder ? Path.Combine(strFolder, strBase + ext) : strOutputFile;
            // Created before any branch runs, including branches that write beside the source
            // files instead.
            Directory.CreateDirectory(strFolder);
            try
            {
                switch (iMode)
                {
                    case ImageProcessMode.Thumbnails:
                        // Each tuple holds the thumbnail path, whether the source is a cine and
                        // its index in the sorted list. The index stays true to the source even
                        // when earlier thumbnails failed.
                        var thumbs = new List<Tuple<string, bool, int>>();
                        for (int i = 0; i < files.Count; i++)
                        {
                            DicomFile df = DicomFile.Open(files[i]);
                            string strThumb = GetThumbImagePathForDICOMFile(files[i]);
                            using (Bitmap bmp = MediaUtils.RenderDicomImage(df, out _, out _))
                            {
                                if (bmp != null && CreateThumbnail(bmp, strThumb, m_ThumbWidth, m_ThumbHeight, m_CompressionLevel))
                                    thumbs.Add(Tuple.Create(strThumb, CineTools.IsCine(df), i));
                            }
                        }
                        ret.FileList.AddRange(thumbs.Select(t => t.Item1));
                        RaiseThumbListReady(thumbs);
                        break;
                    case ImageProcessMode.IndividualExport:
                    case ImageProcessMode.EmailExport:
                    case ImageProcessMode.ExportWithHTML:
                        string ext = MediaUtils.GetFileExtForImageFormat(outputFormat);
                        for (int i = 0; i < files.Count; i++)
                        {
                            using (Bitmap bmp = MediaUtils.RenderDicomImage(files[i], out _, out _))
                            {
                                if (bmp == null)
                                    continue;
                                // Numbers follow each file's position from 1, so a render that
                                // fails leaves a gap. For a series folder "S1", the third file
                                // becomes "S1_3" with the format's extension.
                                string strImage = Path.Combine(strFolder, strBase + "_" + (i + 1) + ext);
                                MediaUtils.SaveBitmapToFile(bmp, strImage, outputFormat, m_CompressionLevel);
                                ret.FileList.Add(strImage);
                            }
                        }
                        // A web page failure only sets the message. Success still depends on
                        // whether any images were saved.
                        if (iMode == ImageProcessMode.ExportWithHTML && !CreateWebPageMockup(ret.FileList.ToArray(), strFolder))
                            ret.RetStr = "Could not write the web page of " + strSeriesPath;
                        break;
                    case ImageProcessMode.StitchedExport:
                        // Every file is opened and rendered at once, so memory grows with the
                        // series size.
                        DicomFile[] dicomFiles = files.Select(f => DicomFile.Open(f)).ToArray();
                        Bitmap[] bitmaps = dicomFiles.Select(df => MediaUtils.RenderDicomImage(df, out _, out _)).ToArray();
                        var reportIndexes = new List<int>();
                        for (int i = 0; i < files.Count; i++)
                        {
                            if (bitmaps[i] != null && MediaUtils.IsReportWorksheetImage(dicomFiles[i], bitmaps[i], m_PhilipsAffinitiReports, m_SamsungMedisonReports, m_SamsungMedisonAccuvixReports))
                                reportIndexes.Add(i);
                        }
                        string strStitched = single(MediaUtils.GetFileExtForImageFormat(outputFormat));
                        // The bitmap array is passed by ref, so the loop below disposes whatever
                        // array ExportStitched leaves behind. Null entries are skipped.
                        MediaUtils.ExportStitched(ref bitmaps, strStitched, outputFormat, m_CompressionLevel, reportIndexes, iMaxFileSize);
                        foreach (Bitmap bmp in bitmaps)
                            bmp?.Dispose();
                        ret.FileList.Add(strStitched);
                        break;
                    case ImageProcessMode.StructuredReportExport:
                    case ImageProcessMode.ExcelConfig:
                        // An existing m_SR is reused; otherwise a fresh one is made. Non-report
                        // files are filtered out, each opened once by the filter and again by
                        // LoadDICOMFile.
                        Utils.DICOMSR sr = m_SR ?? new Utils.DICOMSR();
                        foreach (string strFile in files.Where(IsStructuredReport))
                        {
                            sr.LoadDICOMFile(strFile);
                            sr.GetDICOMDemographics(m_NextGenGEFormat ? Utils.DICOMSR.SRFlatFileFormat.GE : Utils.DICOMSR.SRFlatFileFormat.Momentum, out List<string> lines);
                            // In Excel mode every report targets the same single path, so FileList
                            // can list that path more than once.
                            string strReport = iMode == ImageProcessMode.ExcelConfig ? single(".xlsx") : Path.Combine(strFolder, Path.GetFileNameWithoutExtension(strFile) + ".txt");
                            if (iMode == ImageProcessMode.ExcelConfig)
                                sr.ExportToExcel(strReport, lines);
                            else
                                WriteStringListToFile(strReport, lines);
                            ret.FileList.Add(strReport);
                        }
                        break;
                    case ImageProcessMode.ReadInstanceUIDs:
                        foreach (string strFile in files)
                        {
                            // TrimEnd strips the null and space padding that DICOM values may
                            // carry.
                            if (DicomFile.Open(strFile).Dataset.TryGetString(DicomTag.SOPInstanceUID, out string strUID))
                                ret.FileList.Add(strUID.TrimEnd('\0', ' '));
                        }
                        break;
                    case ImageProcessMode.UpdateSorting:
                        // Reversal happens before the list is stored, so m_ImageFileList holds the
                        // order the viewer will use.
                        if (m_ReverseOrder)
                            files.Reverse();
                        m_ImageFileList = files;
                        m_SelectedSerAlreadySorted = true;
                        ret.FileList.AddRange(files);
                        break;
                    case ImageProcessMode.Archive:
                    case ImageProcessMode.CreateCloudArchive:
                        // Both archive modes write to the single-output path.
                        string strZip = single(".zip");
                        if (iMode == ImageProcessMode.Archive)
                        {
                            CreateZIPArchive(strZip, files.ToArray());
                        }
                        else
                        {
                            // Cloud archives are zipped under a unique temporary name, encrypted
                            // into the target and then deleted. Success depends only on whether
                            // the target exists.
                            string strPlainZip = Path.Combine(m_TempDir, Guid.NewGuid() + ".zip");
                            CreateZIPArchive(strPlainZip, files.ToArray());
                            EncryptFile(strPlainZip, strZip);
                            File.Delete(strPlainZip);
                        }
                        if (File.Exists(strZip))
                            ret.FileList.Add(strZip);
                        break;
                    case ImageProcessMode.Encrypt:
                    case ImageProcessMode.Decrypt:
                        foreach (string strFile in files)
                        {
                            // Encrypting "a.dcm" writes "a.dcm.enc"; decrypting "a.dcm.enc" writes
                            // "a.dcm". Only files whose call returns true are listed.
                            string strTarget = Path.Combine(strFolder, iMode == ImageProcessMode.Encrypt ? Path.GetFileName(strFile) + ".enc" : Path.GetFileNameWithoutExtension(strFile));
                            if (iMode == ImageProcessMode.Encrypt ? EncryptFile(strFile, strTarget) : DecryptFile(strFile, strTarget))
                                ret.FileList.Add(strTarget);
                        }
                        break;
                    case ImageProcessMode.ConvertCine:
                        var cineTools = new CineTools { UsingFoDicom = m_UseFoDicom, PelvoNoTools = this, StartupPath = m_StartupPath, BGRFlip = m_BGRFlip, FrameBatchSize = m_CineFrameBatchSize, ShowProgress = m_ShowCineConversionProgress };
                        foreach (string strFile in files)
                        {
                            DicomFile df = DicomFile.Open(strFile);
                            // Non-cine files are skipped without any message.
                            if (!CineTools.IsCine(df))
                                continue;
                            string strVideo = m_CineMpeg4 ? GetMp4PathForDICOMFile(strFile) : GetWebmPathForDICOMFile(strFile);
                            ConvertCineRet cine = await cineTools.ConvertDICOMFileToVideoAsync(strFile, strVideo, m_CineAnonPreconvert, false, m_CropClinicalCine,
                                m_CineMpeg4 ? Accord.Video.FFMPEG.VideoCodec.H264 : Accord.Video.FFMPEG.VideoCodec.VP8);
                            if (!cine.Success)
                            {
                                // A failed conversion replaces the message and moves on, so only
                                // the last failure's log remains.
                                ret.RetStr = string.Join(Environment.NewLine, cine.Log);
                                continue;
                            }
                            // The measured duration is stored against the trimmed instance UID in
                            // either the live or the archive database.
                            if (df.Dataset.TryGetString(DicomTag.SOPInstanceUID, out string strUID))
                                m_DBUtils.SetCineDuration(strUID.TrimEnd('\0', ' '), cine.Duration, bViewingArchive);
                            ret.FileList.Add(strVideo);
                        }
                        break;
                    case ImageProcessMode.CloudUpload:
                        var uploader = new Cloud.S3Uploader(m_CloudAccessKey, m_CloudSecretKey, m_CloudRegionName, m_CloudBucketName, m_CloudClinicSubDir);
                        // Object keys take the form studyParent/study/series/file. For example,
                        // StudyPath "D:\img\P1\S1", series "R1" and file "a.dcm" give
                        // "P1/S1/R1/a.dcm".
                        var queue = files.Select(f => Tuple.Create(f, Path.GetFileName(Path.GetDirectoryName(ret.StudyPath)) + "/" + Path.GetFileName(ret.StudyPath) + "/" + Path.GetFileName(strSeriesPath) + "/" + Path.GetFileName(f), false)).ToList();
                        Cloud.S3UploadRet upload = await uploader.UploadDICOMFiles(queue);
                        ret.Success = upload.Success;
                        ret.RetStr = upload.ErrMsg;
                        ret.Ex = upload.ex;
                        if (upload.Success)
                            ret.FileList.AddRange(queue.Select(q => q.Item2));
                        // Returns early, so the shared success rule below does not apply to
                        // uploads.
                        return ret;
                }
                // Success means at least one output was made. The fallback message names the mode
                // and the series path.
                ret.Success = ret.FileList.Count > 0;
                if (!ret.Success && string.IsNullOrEmpty(ret.RetStr))
                    ret.RetStr = iMode + " made nothing of " + strSeriesPath;
            }
            catch (Exception ex)
            {
                ret.Success = false;
                ret.RetStr = StringHelpers.GetExceptionDetailsString(ex);
                ret.Ex = ex;
            }
            return ret;
        }

        /// <summary>
        /// Whether the file is a structured report (its SOP class is one of the SR storage classes).
        /// </summary>
        private static bool IsStructuredReport(string strFile)
        {
            // False when the file has no SOP Class UID. The prefix is compared ordinally, and each
            // check opens and parses the whole file.
            return DicomFile.Open(strFile).Dataset.TryGetString(DicomTag.SOPClassUID, out string strClass) && strClass.StartsWith("1.2.840.10008.5.1.4.1.1.88.", StringComparison.Ordinal);
        }
    }
}
