using Dicom;
using Dicom.Imaging;
using DICOMSharp;
using DICOMSharp.Data;
using DICOMSharp.Data.Elements;
using PelvoNo.Constants;
using Newtonsoft.Json;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace PelvoNo
    {
    public partial class MomentumTools
        {
        #region General Tools

        /// <summary>
        /// This is a function that looks up the redaction templates for the manufacturer and model of this image, then
        /// parses them as necessary and returns an array of rectangles as required for the redaction process of the bitmap for this image.
        /// This version uses DICOMSharp.Data.DICOMData items.
        /// </summary>
        /// <param name="bmpOrigImage">The bitmap of the original image to be redacted.</param>
        /// <param name="dicomData">The DICOMSharp.Data.DICOMData items for the original image to be redacted.</param>
        /// <returns>Returns an array of rectangles to be redacted for this specific image.</returns>
        private Rectangle[] GetRedactionRects(Image bmpOrigImage, DICOMData dicomData)
            {
            // With neither template strings nor parsed templates there is nothing to match, so no
            // rectangles are produced.
            if (m_RedactionTemplateStrings.Count == 0 && m_RedactionTemplates.Count == 0)
                {
                return null;
                }
            if (dicomData == null)
                {
                return null;
                }
            Media.MediaUtilsDICOMSharp.GetMakeModelVersion(dicomData, out string strManufacturer, out string strModelNumber, out string strManufModelName);
            // A missing manufacturer stops the lookup, and the reason is left in Globals for the
            // caller to read.
            if (strManufacturer.IsEmptyOrBlank())
                {
                Globals.strLastErrorTitle = Labels.strError;
                Globals.strLastErrorMessage = string.Concat(Constants.Labels.strNoFormattedManufValueReturned, strManufacturer, Constants.Constants.strEffectiveDICOMImageModel, strModelNumber, Constants.Def.strRemColorTextReplacement, strManufModelName, Def.strHexColorBlack);
                return null;
                }
            Trace.WriteLine(string.Empty, string.Empty);

            // The full image bounds, taken from the bitmap, not from the DICOM data.
            Rectangle rcfOrig = new Rectangle() { X = 0, Y = 0, Width = bmpOrigImage.Width, Height = bmpOrigImage.Height };
            Rectangle[] rects = BuildRedactionRects(strManufacturer, strModelNumber, strManufModelName);
            List<Rectangle> rcToFind = new List<Rectangle>();
            if (rects != null)
                {
                List<Rectangle> lstTemp = Enumerable.Empty<Rectangle>().ToList();
                lstTemp.AddRange(rects);
                foreach (Rectangle rc in lstTemp)
                    {
                    if (rcfOrig.Contains(rc))
                        {
                        rcToFind.Add(rc);
                        }
                    }
                }

            // The result always starts with the full image rectangle, followed by any matching
            // template rectangles.
            List<Rectangle> rcfNewRects = Enumerable.Empty<Rectangle>().ToList();
            rcfNewRects.Add(rcfOrig);
            if (Enumerable.Any(rcToFind))
                {
                rcfNewRects.AddRange(rcToFind);
                }

            Rectangle[] rcfNew = rcfNewRects.ToArray();
            if (rcfNew == null)
                {
                Globals.strLastErrorTitle = Labels.strError;
                Globals.strLastErrorMessage = string.Concat(Constants.Labels.strNoManufacturerModelRectangle, strManufacturer, Constants.Constants.strEffectiveDICOMImageModel, strModelNumber, Constants.Def.strRemColorTextReplacement, strManufModelName, Def.strHexColorBlack);
                }
            return rcfNew;
            }

        /// <summary>
        /// This is a function that looks up the redaction templates for the manufacturer and model of this image, then
        /// parses them as necessary and returns an array of rectangles as required for the redaction process of the bitmap for this image.
        /// This version uses Dicom.DicomFile items.
        /// </summary>
        /// <param name="bmpOrigImage">The bitmap of the original image to be redacted.</param>
        /// <param name="dicomData">The Dicom.DicomFile items for the original image to be redacted.</param>
        /// <returns>Returns an array of rectangles to be redacted for this specific image.</returns>
        private Rectangle[] GetRedactionRectsForDicomFile(Image bmpOrigImage, DicomFile dicomData)
            {
            // Null is returned only when both the template strings and the parsed templates are
            // empty.
            if (m_RedactionTemplateStrings.Count == 0)
                {
                if (m_RedactionTemplates.Count == 0)
                    {
                    return null;
                    }
                }
            if (dicomData == null)
                {
                return null;
                }
            Media.MediaUtilsFoDICOM.GetMakeModelVersion(dicomData, out string strManufacturer, out string strModelNumber, out string strManufModelName);
            // In debug mode an empty manufacturer does not stop the lookup. It goes ahead with an
            // empty manufacturer in the key.
            if (strManufacturer.IsEmptyOrBlank() && !m_DebugMode)
                {
                Globals.strLastErrorTitle = Labels.strError;
                Globals.strLastErrorMessage = string.Concat(Constants.Labels.strNoFormattedManufValueReturned, strManufacturer, Constants.Constants.strEffectiveDICOMImageModel, strModelNumber, Constants.Def.strRemColorTextReplacement, strManufModelName, Def.strHexColorBlack);
                return null;
                }

            // The full image bounds, taken from the bitmap, not from the DICOM data.
            Rectangle rcfOrig = new Rectangle() { X = 0, Y = 0, Width = bmpOrigImage.Width, Height = bmpOrigImage.Height };
            Rectangle[] rects = BuildRedactionRects(strManufacturer, strModelNumber, strManufModelName);
            List<Rectangle> rcToFind = new List<Rectangle>();
            if (rects != null)
                {
                List<Rectangle> lstTemp = Enumerable.Empty<Rectangle>().ToList();
                lstTemp.AddRange(rects);
                foreach (Rectangle rc in lstTemp)
                    {
                    if (rcfOrig.Contains(rc))
                        {
                        rcToFind.Add(rc);
                        }
                    }
                }

            // The result always starts with the full image rectangle, followed by any matching
            // template rectangles.
            List<Rectangle> rcfNewRects = Enumerable.Empty<Rectangle>().ToList();
            rcfNewRects.Add(rcfOrig);
            if (Enumerable.Any(rcToFind))
                {
                rcfNewRects.AddRange(rcToFind);
                }

            Rectangle[] rcfNew = rcfNewRects.ToArray();
            if (rcfNew == null)
                {
                Globals.strLastErrorTitle = Labels.strError;
                Globals.strLastErrorMessage = string.Concat(Constants.Labels.strNoManufacturerModelRectangle, strManufacturer, Constants.Constants.strEffectiveDICOMImageModel, strModelNumber, Constants.Def.strRemColorTextReplacement, strManufModelName, Def.strHexColorBlack);
                }
            return rcfNew;
            }

        /// <summary>
        /// This function parses m_RedactionTemplateStrings into m_RedactionTemplates (when no templates are loaded yet), then looks up
        /// the rectangles stored for the manufacturer, model and rectangle strings of the file being redacted.
        /// </summary>
        /// <param name="strManufacturer">The manufacturer of the DICOM file to be redacted.</param>
        /// <param name="strModelNumber">The model name/number of the device that produced the DICOM file to be redacted.</param>
        /// <param name="strRect">The rectangle string (standard for a particular manufacturer and model).</param>
        /// <returns>Returns an array of rectangles to be redacted for this specific image.</returns>
        private Rectangle[] BuildRedactionRects(string strManufacturer, string strModelNumber, string strRect)
            {
            Rectangle[] rcfRet = Def.emptyRectangle;
            string strComb, strMan, strRa;
            // Templates are parsed from the strings only while the dictionary is empty. Once
            // anything is loaded, later changes to m_RedactionTemplateStrings are not picked up
            // here.
            if (Enumerable.Count(m_RedactionTemplates) == 0) // i.e. m_RedactionTemplates is empty, ergo new template(s) from m_RedactionTemplateStrings.
                {
                if (Enumerable.Any(m_RedactionTemplateStrings))
                    {
                    // Only every group-length-th entry of the list is read as a template
                    // definition.
                    for (int intCtr = 0; intCtr < m_RedactionTemplateStrings.Count; intCtr += Def.intLengthOfParametersForRedactionTemplate)
                        {
                        string strDef = m_RedactionTemplateStrings[intCtr];
                        if (!strDef.IsEmptyOrBlank())
                            {
                            // The separator count is checked before splitting, so short
                            // definitions are skipped rather than indexed past their end.
                            if (strDef.Count(x => x == Def.chrDictionarySeparator) >= Def.intMinNumberOfParametersForRedactionTemplate) // Ergo manufacturer and modelnumber and rectangle described.
                                {
                                string[] strParams = strDef.Split(Def.chrDictionarySeparator);
                                if (Enumerable.Count(strParams) > Def.intMinNumberOfParametersForRedactionTemplate)
                                    {
                                    // The key is manufacturer, model and rectangle string joined
                                    // by the separator, the same shape built for the lookup below,
                                    // so both must stay in step.
                                    strComb = string.Format("{0}{1}{2}{3}{4}", strParams[Def.intRedactionTemplateManufacturerIndex], Def.chrDictionarySeparator, strParams[Def.intRedactionTemplateModelNumberIndex], Def.chrDictionarySeparator, strParams[Def.intRedactionTemplateRectangleIndex]);
                                    StringBuilder sbTemp = new StringBuilder();
                                    // The stored value joins every group-length-th field from the
                                    // manufacturer index on, with no trailing separator.
                                    for (int intCtr1 = Def.intRedactionTemplateManufacturerIndex; intCtr1 < Enumerable.Count(strParams); intCtr1 += Def.intLengthOfParametersForRedactionTemplate)
                                        {
                                        sbTemp.Append(strParams[intCtr1]);
                                        if (intCtr1 < Enumerable.Count(strParams) - Def.intLengthOfParametersForRedactionTemplate)
                                            {
                                            sbTemp.Append(Def.chrDictionarySeparator);
                                            }
                                        }
                                    // The first definition for a key wins. Later duplicates are
                                    // ignored rather than raising on Add.
                                    if (Enumerable.Count(m_RedactionTemplates) == 0)
                                        {
                                        m_RedactionTemplates.Add(strComb, sbTemp.ToString());
                                        }
                                    else
                                        {
                                        if (!m_RedactionTemplates.ContainsKey(strComb)) // Do not overwrite already present entries.
                                            {
                                            m_RedactionTemplates.Add(strComb, sbTemp.ToString());
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            if (Enumerable.Any(m_RedactionTemplates)) // m_RedactionTemplates should have all part (static) and new (dynamic) redaction templates.
                {
                // The lookup needs an exact match on all three parts. Any other combination falls
                // through and returns Def.emptyRectangle.
                strMan = string.Format("{0}{1}{2}{3}{4}", strManufacturer, Def.chrDictionarySeparator, strModelNumber, Def.chrDictionarySeparator, strRect);
                if (m_RedactionTemplates.ContainsKey(strMan))
                    {
                    strRa = m_RedactionTemplates[strMan];
                    if (!strRa.IsEmptyOrBlank())
                        {
                        if (strRa.Count(x => x == Def.chrDictionarySeparator) >= Def.intMinNumberOfParametersForRedactionTemplate)
                            {
                            string[] strParams = strRa.Split(Def.chrDictionarySeparator);
                            int intCount = Enumerable.Count(strParams);
                            if (intCount >= Def.intMinNumberOfParametersForRedactionTemplate)
                                {
                                // Integer division: each rectangle takes a fixed group of fields,
                                // so the array holds one entry per complete group.
                                int intRectCount = intCount / Def.intLengthOfParametersForRedactionTemplate;
                                int intCtr1 = Def.intRedactionTemplateManufacturerIndex;
                                rcfRet = new Rectangle[intRectCount];
                                for (int intCtr = Def.intRedactionTemplateManufacturerIndex; intCtr < intCount; intCtr += Def.intLengthOfParametersForRedactionTemplate)
                                    {
                                    // Within each group the template index constants serve as
                                    // offsets: X at the group start, then Y, Width and Height at
                                    // the model, rectangle and height offsets.
                                    rcfRet[intCtr1].X = Convert.ToInt32(strParams[intCtr]);
                                    rcfRet[intCtr1].Y = Convert.ToInt32(strParams[intCtr + Def.intRedactionTemplateModelNumberIndex]);
                                    rcfRet[intCtr1].Width = Convert.ToInt32(strParams[intCtr + Def.intRedactionTemplateRectangleIndex]);
                                    rcfRet[intCtr1++].Height = Convert.ToInt32(strParams[intCtr + Def.intRectHeightIndex]);
                                    }
                                }
                            }
                        }
                    }
                }

            return rcfRet;
            }

        /// <summary>
        /// Gets the DICOM Redaction information for the specified DICOM image, then
        /// determines the rectangles to redact based on OCR of parts of the image (that may contain PHI).
        /// </summary>
        /// <param name="strDICOMImage">The DICOM image for parsing of potential PHI.</param>
        /// <returns>Returns the rectangles (in RedactRectsRet format) to redact in the returned DICOM image.</returns>
        public async Task<RedactRectsRet?> GetRedactRectsBmpForFile(string strDICOMImage)
            {
            RedactRectsRet rret = new RedactRectsRet();
            // rret is replaced by the out value. The image size read below comes from that call,
            // not from the new instance above.
            GetRedactRectsForFromString(strDICOMImage, out List<Rectangle> rects, out rret, out Image bmp, out _, out bool bFileExists);
            if (bFileExists)
                {
                // Only the width and height already copied into rret are used, so the bitmap can
                // be released at once.
                bmp.Dispose();

                Rectangle rcfOrig = new Rectangle() { X = 0, Y = 0, Width = rret.imageWidth, Height = rret.imageHeight };

                // With OCR bypassed, the rectangles from GetRedactRectsForFromString are
                // serialised as they are, without the bounds filter.
                if (!Globals.bByPassOCR)
                    {
                    Media.MediaUtilsFoDICOM.GetMakeModelVersion(DicomFile.Open(strDICOMImage), out string strManufacturer, out string strModel, out _);

                    rects = await GetRectsForImageAsync(strDICOMImage, strModel, strManufacturer);

                    List<Rectangle> lstTemp = new List<Rectangle>();

                    if (rects != null)
                        {
                        lstTemp.AddRange(rects);
                        }
                    // The full image rectangle is always added, so images without OCR results
                    // still get a redaction area.
                    lstTemp.Add(rcfOrig); // This allows redacting Nonimages (e.g., "Excel", "Proprietary", etc.) - i.e. image where OCR is not performed.

                    // A new list, since the OCR lookup may have returned none.
                    rects = new List<Rectangle>();
                    if (Enumerable.Any(lstTemp))
                        {
                        // Walks the list backwards, so the surviving rectangles come out in
                        // reverse order and the full image rectangle, added last, ends up first.
                        for (int i = Enumerable.Count(lstTemp) - Def.intSubOne; i >= Def.intZero; i -= Def.intSubOne)
                            {
                            Rectangle rc = lstTemp[i];
                            // Keeps only rectangles lying wholly inside the image bounds.
                            // Rectangle.Contains is inclusive, so the full image rectangle itself
                            // always passes.
                            if (rcfOrig.Contains(rc))
                                {
                                rects.Add(lstTemp[i]);
                                }
                            }
                        }
                    }

                // Each rectangle is written as X, Y, Width, Height, all joined by the separator
                // with none at the end. With separator "sep", rectangles (0,0,640,480) and
                // (10,20,100,30) give "0sep0sep640sep480sep10sep20sep100sep30". An empty list
                // gives an empty string.
                rret.rectangles = string.Empty;
                for (int index = 0; index < rects.Count; index++)
                    {
                    var rect = rects[index];
                    rret.rectangles += rect.X;
                    rret.rectangles += Def.strRedactRectsRetSep;
                    rret.rectangles += rect.Y;
                    rret.rectangles += Def.strRedactRectsRetSep;
                    rret.rectangles += rect.Width;
                    rret.rectangles += Def.strRedactRectsRetSep;
                    rret.rectangles += rect.Height;
                    if (index < rects.Count - 1)
                        {
                        rret.rectangles += Def.strRedactRectsRetSep;
                        }
                    }
                }
            else
                {
                // A null result, not an empty one, signals that the file was not found.
                return null;
                }

            return rret;
            }

        #endregion
        }
    }
