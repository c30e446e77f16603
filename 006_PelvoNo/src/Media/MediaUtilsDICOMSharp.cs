/*
 * Reads manufacturer, model and software-version strings from a DICOMSharp DICOMData, compares
 * them with fixed triples, and renders frames to bitmaps. Every text read follows the same path:
 * fetch the element by predefined tag, decode its raw bytes as UTF-8 and strip trailing NUL
 * characters. GetMakeModelVersion also cleans the strings for display, while
 * IsSpecifiedMakeModelRev compares them as read. Rendering goes through DICOMUtilsV2, and failures
 * are logged instead of thrown.
 */
using System;
using System.Drawing;
using DICOMSharp.Data;
using DICOMSharp.Data.Elements;
using PelvoNo.Logging;

namespace PelvoNo.Media
{
    public static class MediaUtilsDICOMSharp
    {
        /// <summary>
        /// A null argument is the only case that returns a value other than NotBlacklisted.
        /// </summary>
        public static BlacklistedDicom IsBlacklistedDicom(DICOMData dd)
        {
            BlacklistedDicom bl = BlacklistedDicom.NotBlacklisted;
            if (dd == null)
            {
                return BlacklistedDicom.DICOMDataIsNull;
            }

            return bl;
        }

        public static bool IsSonoScapeP40R354(DICOMData dd)
        {
            // Delegates to IsSpecifiedMakeModelRev, so a tag missing from the data still counts as
            // a match.
            return IsSpecifiedMakeModelRev(dd, "SonoScape", "P40", "R3.54");
        }

        public static bool IsSonoScapePADR100(DICOMData dd)
        {
            return IsSpecifiedMakeModelRev(dd, "SonoScape", "PA-DR100", "V01.011");
        }

        /// <summary>
        /// Each output is String.Empty when the data is null or lacks the tag, except the version,
        /// which then becomes "NA".
        /// </summary>
        public static void GetMakeModelVersion(DICOMData dicomData, out string strMfg, out string strModel, out string strVersion)
        {
            strMfg = String.Empty;
            if (dicomData != null && dicomData.Elements.ContainsKey((uint)PredefinedTag.Manufacturer))
            {
                DICOMElement de = dicomData.Elements[(uint)PredefinedTag.Manufacturer];
                // TrimEnd removes only trailing NULs; any NUL left inside the text is then turned
                // into a space.
                strMfg = System.Text.Encoding.UTF8.GetString(de.Data).TrimEnd(new char[] { '\0' });

                if (strMfg.IndexOf((char)0) >= 0)
                {
                    strMfg = strMfg.Replace((char)0, (char)0x20);
                }
            }

            strModel = String.Empty;
            if (dicomData != null && dicomData.Elements.ContainsKey((uint)PredefinedTag.ManufacturerModelName))
            {
                DICOMElement de = dicomData.Elements[(uint)PredefinedTag.ManufacturerModelName];
                strModel = System.Text.Encoding.UTF8.GetString(de.Data).TrimEnd(new char[] { '\0' });

                if (strModel.IndexOf((char)0) >= 0)
                {
                    strModel = strModel.Replace((char)0, (char)0x20);
                }
            }

            strVersion = String.Empty;
            if (dicomData != null && dicomData.Elements.ContainsKey((uint)PredefinedTag.SoftwareVersions))
            {
                DICOMElement de = dicomData.Elements[(uint)PredefinedTag.SoftwareVersions];
                strVersion = System.Text.Encoding.UTF8.GetString(de.Data).TrimEnd(new char[] { '\0' });

                // The version is cut at the first ASCII file-separator character (28), so "R3.54"
                // followed by that character and more text yields "R3.54".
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

            // A missing, empty or separator-first version is reported as "NA", never as an empty
            // string.
            if (string.IsNullOrEmpty(strVersion))
            {
                strVersion = "NA";
            }
        }

        /// <summary>
        /// Each of the three checks starts true and is only overwritten when its tag exists, so
        /// null data or data with none of the tags returns true.
        /// </summary>
        public static bool IsSpecifiedMakeModelRev(DICOMData dd, string Mfg, string Model, string Rev)
        {
            bool isSpecified = true;
            if (dd != null && dd.Elements.ContainsKey((uint)PredefinedTag.Manufacturer))
            {
                DICOMElement de = dd.Elements[(uint)PredefinedTag.Manufacturer];
                string dataMfg = System.Text.Encoding.UTF8.GetString(de.Data).TrimEnd(new char[] { '\0' });

                // Only trailing NULs are stripped before comparing, so the stored text must
                // otherwise equal the argument exactly.
                isSpecified = (dataMfg.CompareTo(Mfg) == 0);
            }

            bool isMatch = true;
            if (dd != null && dd.Elements.ContainsKey((uint)PredefinedTag.ManufacturerModelName))
            {
                DICOMElement de = dd.Elements[(uint)PredefinedTag.ManufacturerModelName];
                string dataModel = System.Text.Encoding.UTF8.GetString(de.Data).TrimEnd(new char[] { '\0' });

                isMatch = (dataModel.CompareTo(Model) == 0);
            }

            bool isRev = true;
            if (dd != null && dd.Elements.ContainsKey((uint)PredefinedTag.SoftwareVersions))
            {
                DICOMElement de = dd.Elements[(uint)PredefinedTag.SoftwareVersions];
                string dataRev = System.Text.Encoding.UTF8.GetString(de.Data).TrimEnd(new char[] { '\0' });

                // The whole stored version is compared, without the separator cut that
                // GetMakeModelVersion applies.
                isRev = (dataRev.CompareTo(Rev) == 0);
            }

            return (isSpecified && isMatch && isRev);
        }

        /// <summary>
        /// Returns null when rendering throws; callers must check the result.
        /// </summary>
        public static Bitmap RenderDicomImage(DICOMData data, int iFrame = 0, bool BGRFlip = false)
        {
            Bitmap bmp = null;
            try
            {
                bmp = DICOMUtilsV2.RenderDicomImage(data, iFrame, BGRFlip, false);
            }
            catch (Exception ex)
            {
                string m = String.Format("RenderDicomImage() Failed - Error: {0}", ex);
                // The source file name is added to the log only for this exact exception message.
                if (ex.Message.Equals("This feature NOT supported"))
                {
                    m += String.Format(" - Filename: '{0}'",
                       data.DataSet.SourceFile.FileName());
                }
                Common.Log(String.Empty, m);                
            }

            return bmp;
        }
    }
}
