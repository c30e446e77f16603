/*
 * Loads a DICOM file and returns its make, model and revision, a rendered image, blacklist data
 * from rendering and redaction rectangles for that image, using fo-dicom or DICOMSharp as
 * m_UseFoDicom selects. On the fo-dicom path, a failed render can be retried with DICOMSharp,
 * which then replaces the fields it sets. A file that cannot be read sets
 * Globals.strLastErrorMessage and returns the result with those fields unfilled. A second method
 * fetches release information as JSON and reports it only when it is newer than the running
 * assembly.
 */
using DICOMSharp.Data;
using PelvoNo.Constants;
using PelvoNo.Media;
using Dicom;
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;

namespace PelvoNo
{
    public partial class MomentumTools
    {
        public async Task<RedactRectsRet> RedactRects(string _SrcPath)
        {
            var ret = new RedactRectsRet(null);
            if (m_UseFoDicom)
            {
                DicomFile DcmF = await DicomFile.OpenAsync(_SrcPath, FileReadOption.ReadAll);
                if (DcmF != null)
                {
                    MediaUtilsFoDICOM.GetMakeModelVersion(DcmF, out ret.Manufacturer, out ret.Model, out ret.Revision);

                    FallbackDicom fallback;
                    // Rendering also fills the blacklist and says through fallback whether another
                    // reader may succeed, which decides the retry below.
                    ret.Image = MediaUtils.RenderDicomImage(DcmF, out ret.DicomBlacklist, out fallback, 0);
                    if (ret.Image != null)
                        ret.Rects = GetRedactionRectsForDicomFile(ret.Image, DcmF);

                    // The retry runs only when rendering returned no image and the fallback value
                    // asks for one, so a successful fo-dicom render never parses the file a second
                    // time.
                    if (ret.Image == null && fallback != FallbackDicom.NoFallbackNeeded)
                    {
                        // fo-dicom could not render the image; retry with DICOMSharp
                        DICOMData DcD = new DICOMData();
                        if (DcD.ParseFile(_SrcPath, true, m_DICOMSharpLogger))
                        {
                            // On the retry, these calls overwrite the make, model, revision and
                            // blacklist values that fo-dicom produced.
                            MediaUtilsDICOMSharp.GetMakeModelVersion(DcD, out ret.Manufacturer, out ret.Model, out ret.Revision);

                            ret.Image = MediaUtils.RenderDicomImage(DcD, out ret.DicomBlacklist, 0, BGRFlip: m_BGRFlip);
                            if (ret.Image != null)
                                ret.Rects = GetRedactionRects(ret.Image, DcD);
                        }
                        else
                        {
                            Globals.strLastErrorMessage = string.Concat("LoadDICOMFileFullyFromDiskOrWeb: could not read ", _SrcPath);
                        }
                    }
                }
                else
                {
                    Globals.strLastErrorMessage = string.Concat("LoadDICOMFileFullyFromDiskOrWeb: could not read ", _SrcPath);
                }
            }
            else
            {
                DICOMData DcD = new DICOMData();
                if (DcD.ParseFile(_SrcPath, true, m_DICOMSharpLogger))
                {
                    MediaUtilsDICOMSharp.GetMakeModelVersion(DcD, out ret.Manufacturer, out ret.Model, out ret.Revision);

                    ret.Image = MediaUtils.RenderDicomImage(DcD, out ret.DicomBlacklist, 0, BGRFlip: m_BGRFlip);
                    if (ret.Image != null)
                        ret.Rects = GetRedactionRects(ret.Image, DcD);
                }
                else
                {
                    Globals.strLastErrorMessage = string.Concat("LoadDICOMFileFullyFromDiskOrWeb: could not read ", _SrcPath);
                }
            }

            return ret;
        }

        /// <summary>
        /// Any failure in the request, the read or the JSON parse lands in the empty catch, so the
        /// caller gets the result as constructed, with nothing set here.
        /// </summary>
        public async Task<NewVersionFoundRet> CheckForNewVersion(CancellationToken cancel)
        {
            var ret = new NewVersionFoundRet(string.Empty);

            try
            {
                using (var client = new HttpClient())
                {
                    HttpResponseMessage response = await client.GetAsync("https://updates.example/momentum/version.json", cancel);
                    Stream input = await response.Content.ReadAsStreamAsync();

                    var serializer = new DataContractJsonSerializer(typeof(MomentumNewVersionInfo));
                    var config = (MomentumNewVersionInfo)serializer.ReadObject(input);

                    var PelvoNoVersion = Assembly.GetExecutingAssembly().GetName().Version;

                    if (new Version(config.MajorVer, config.MinorVer, config.BuildNum) > PelvoNoVersion)
                    {
                        ret.NewVersionFound = true;

                        ret.MajorVerFound = config.MajorVer;
                        ret.MinorVerFound = config.MinorVer;
                        ret.BuildNumFound = config.BuildNum;
                        // The required-version fields are copied as read; no comparison against
                        // them happens here.
                        ret.RequiredMajorVerFound = config.RequiredMajorVer;
                        ret.RequiredMinorVerFound = config.RequiredMinorVer;
                        ret.RequiredBuildNumFound = config.RequiredBuildNum;
                        ret.NoteworthyReleaseNotes = config.NoteworthyReleaseNotes;
                    }
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }
    }
}
