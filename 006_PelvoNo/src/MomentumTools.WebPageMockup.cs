/*
 * Builds a set of linked HTML pages, one per image, from a line-based template, then packs them
 * with the images into a ZIP archive. CreateWebPageMockup walks the images in order. Page 0 is
 * written as index.html and page i as m_WebMockupBaseFileName_i.html in the output folder's html
 * subfolder, and every link it generates follows that same naming. Each template line is copied
 * through, with one known bracketed placeholder replaced by markup that depends on the current
 * page index and the image count. Failures are reported through Constants.Globals and RecordError
 * rather than thrown to the caller.
 */
using System;


using System.IO;

using System.Linq;


namespace PelvoNo {
    public partial class MomentumTools
    {
        /// <summary>
        /// Returns whatever CreateZIPArchive reports once all pages are written. It returns false
        /// when the template has no lines or when any step throws.
        /// </summary>
        public bool CreateWebPageMockup(string[] imageFiles, string strOutputFolder, string strOutputZip = "")
        {
            bool blnReturn = false;
            string strFunctionName = "CreateWebPageMockup";

            // With an empty template nothing is written, no error is recorded, and the method
            // returns false.
            if (m_WebMockupTemplate.Any())
            {
                try
                {
                    string strInsert;
                    string strReturn;

                    string strStyleFile;

                    // The path is built by plain concatenation rather than Path.Combine, so it
                    // names a "template" subfolder only when strOutputFolder ends with a directory
                    // separator.
                    string strTemplateFolder = strOutputFolder + "template";

                    // intCount bounds the page loop, the thumbnail window and the Next/Last links,
                    // so every link points at a page this loop writes.
                    int intCount = imageFiles.Count();


                    int i;

                    string strThumb;

                    string strOutFile;

                    for (i = 0; i < intCount; i = i + 1)
                    {
                        // Only the bare file name is kept, and the [GALLERY] markup uses it as
                        // both image source and alt text, so it resolves relative to the page.
                        strThumb = Path.GetFileName(imageFiles[i]);

                        // The thumbnail lookup for the current image runs before its page is
                        // written, and its return value is not kept here.
                        GetThumbnailFromImageFile(this, imageFiles[i]);

                        // Example with base name "page": i = 0 writes index.html and i = 3 writes
                        // page_3.html.
                        if (i == 0)
                        {
                            strOutFile = "index.html";
                        }
                        else
                        {
                            strOutFile = m_WebMockupBaseFileName + "_" + i + ".html";
                        }

                        strReturn = Path.Combine( strOutputFolder,  "html", strOutFile);

                        // Any earlier page with the same name is removed before the new one is
                        // created.
                        if (File.Exists(strReturn))
                        {
                            File.Delete(strReturn);
                        }

                        StreamWriter outSR = File.CreateText(strReturn);
                        // The finally block disposes the writer even when a line fails, and the
                        // exception then reaches the outer catch.
                        try
                        {
                            // Placeholders are tested in a fixed order: IMAGE_FILE, GALLERY,
                            // THUMBNAILS or PREV_IMAGE, then FIRST_LINK. Only the first one found
                            // is replaced, so a line holding two different placeholders keeps the
                            // second unchanged.
                            foreach (string strLine in m_WebMockupTemplate)
                            {
                                if (strLine.IndexOf("[IMAGE_FILE]") >= 0)
                                {
                                    // [IMAGE_FILE] becomes inline attributes, not a path. The
                                    // element stays hidden until its onload handler sets display
                                    // to block, and it is capped at 1500px wide.
                                    strStyleFile = "style=\"width: 100%; max-width: 1500px;overflow: auto;display: none;\" onload=\"this.style.display='block'\"  ";
                                    strInsert = strLine.Replace("[IMAGE_FILE]", strStyleFile);
                                }
                                else if (strLine.IndexOf("[GALLERY]") >= 0)
                                {
                                    // [GALLERY] becomes a hidden div holding one 300x200 thumbnail
                                    // of the current image, shown once it loads. Its click handler
                                    // passes an empty string to fileSelected.
                                    string[] ss = new string[5];
                                    ss[0] = "<div id=\"appendHere\" style=\"overflow: auto;display: none;\"><div class=\"thumbnail\">" +
                                        "    <img src=\"";
                                    ss[1] = strThumb;
                                    ss[2] = "\" onload=\"this.style.display='block'\" alt=\"";
                                    ss[3] = strThumb;
                                    ss[4] = "\"  " +
                                        "width=\"300\" height= \"200\" onclick=\"fileSelected('')\" />" +
                                    "    </div></div>";
                                    strInsert = strLine.Replace("[GALLERY]", string.Concat(ss));
                                }
                                else if (strLine.IndexOf("[THUMBNAILS]") >= 0 || strLine.IndexOf("[PREV_IMAGE]") >= 0)
                                {
                                    // Both placeholders receive the same thumbnail strip, and
                                    // [PREV_IMAGE] only adds a line break after each entry. If a
                                    // line holds both placeholders, only [PREV_IMAGE] is replaced.
                                    bool blnPrev = strLine.IndexOf("[PREV_IMAGE]") >= 0;

                                    // This picks a window of up to 40 pages. Pages above 20 start
                                    // 20 back, and pages 0 to 20 start at their own index.
                                    int intStart = i > 20 ? i - 20 : i;

                                    int intEnd;

                                    // When the window would run past the end, it is pulled back to
                                    // the last 40 and clamped at 0. Example with 100 images and i
                                    // = 90: start 70, end 100, start 60. Example with 15 images
                                    // and i = 3: start 3, end 15, start -25 becomes 0, so all 15
                                    // are shown.
                                    if (intStart + 40 > intCount)
                                    {
                                        intEnd = intCount;
                                        intStart = intEnd - 40;
                                        if (intStart < 0)
                                        {
                                            intStart = 0;
                                        }
                                    }
                                    else
                                    {
                                        // Example with 100 images and i = 10: start stays 10 and
                                        // the end is 50, so pages 10 to 49 are listed.
                                        intEnd = intStart + 40;
                                    }

                                    strInsert = string.Empty;

                                    int j;

                                    for (j = intStart; j < intEnd; j = j + 1)
                                    {
                                        // Page 0's thumbnail links to index.html and the others
                                        // link to their numbered page, matching the file names
                                        // written above. Each link opens in a new tab.
                                        if (j == 0)
                                        {
                                            strInsert = strInsert + "<div class=\"thumbnail\">" +
                                                "<a target=\"_blank\" href=\"index.html\">" +
                                                "<img src=\"" + GetThumbnailFromImageFile(this, imageFiles[j]) + "\" width=\"300\" height=\"200\"></a>" +
                                                "</div>";
                                        }
                                        else
                                        {
                                            strInsert = strInsert + "<div class=\"thumbnail\">" +
                                            "<a target=\"_blank\" href=\"" + m_WebMockupBaseFileName + "_" + j + ".html\">" +
                                            "<img src=\"" + GetThumbnailFromImageFile(this, imageFiles[j]) + "\" width=\"300\" height=\"200\"></a>" +
                                            "</div>";
                                        }

                                        if (blnPrev)
                                        {
                                            strInsert = strInsert + "</br>";
                                        }
                                    }

                                    if (blnPrev)
                                    {
                                        strInsert = strLine.Replace("[PREV_IMAGE]", strInsert);
                                    }
                                    else
                                    {
                                        strInsert = strLine.Replace("[THUMBNAILS]", strInsert);
                                    }
                                }
                                else if (strLine.IndexOf("[FIRST_LINK]") >= 0)
                                {
                                    // On the first page, "First" is plain text because it is the
                                    // current page. Next goes to page 1 and Last to page intCount
                                    // - 1. A single image gets only "First" and a break.
                                    if (i == 0)
                                    {
                                        strInsert = "First ";
                                        if (intCount > 1)
                                        {
                                            string[] ss = new string[6];
                                            ss[0] = strInsert;
                                            ss[1] = "<a href=\"";
                                            ss[2] = m_WebMockupBaseFileName;
                                            ss[3] = "_";
                                            ss[4] = Convert.ToString(i + 1);
                                            ss[5] = ".html\">Next</a> ";
                                            strInsert = string.Concat(ss);

                                            string[] ss1 = new string[6];
                                            ss1[0] = strInsert;
                                            ss1[1] = "<a href=\"";
                                            ss1[2] = m_WebMockupBaseFileName;
                                            ss1[3] = "_";
                                            ss1[4] = Convert.ToString(intCount - 1);
                                            ss1[5] = ".html\">Last</a>";
                                            strInsert = string.Concat(ss1);
                                        }
                                        else
                                        {
                                            strInsert = strInsert + "<br/>";
                                        }
                                    }
                                    else if ((i == (intCount - 1)))
                                    {
                                        strInsert = "<a href=\"index.html\">First</a> ";
                                        if (i - 1 == 0)
                                        {
                                            strInsert = strInsert + "<a href=\"index.html\">Prev</a><br/><br/>";
                                        }
                                        else
                                        {
                                            string[] ss = new string[6];
                                            ss[0] = strInsert;
                                            ss[1] = "<a href=\"";
                                            ss[2] = m_WebMockupBaseFileName;
                                            ss[3] = "_";
                                            ss[4] = Convert.ToString(i - 1);
                                            ss[5] = ".html\">Prev</a><br/><br/>";
                                            strInsert = string.Concat(ss);
                                        }

                                        strInsert = strInsert + "<br/>";
                                    }
                                    else
                                    {
                                        // Middle pages get all four links. Example with 5 images
                                        // and i = 2: First index.html, Prev base_1.html, Next
                                        // base_3.html, Last base_4.html.
                                        strInsert = "<a href=\"index.html\">First</a> ";
                                        if (i - 1 == 0)
                                        {
                                            strInsert = strInsert + "<a href=\"index.html\">Prev</a><br/><br/>";
                                        }
                                        else
                                        {
                                            string[] ss = new string[6];
                                            ss[0] = strInsert;
                                            ss[1] = "<a href=\"";
                                            ss[2] = m_WebMockupBaseFileName;
                                            ss[3] = "_";
                                            ss[4] = Convert.ToString(i - 1);
                                            ss[5] = ".html\">Prev</a><br/><br/>";
                                            strInsert = string.Concat(ss);
                                        }

                                        string[] ss1 = new string[6];
                                        ss1[0] = strInsert;
                                        ss1[1] = "<a href=\"";
                                        ss1[2] = m_WebMockupBaseFileName;
                                        ss1[3] = "_";
                                        ss1[4] = Convert.ToString(i + 1);
                                        ss1[5] = ".html\">Next</a> ";
                                        strInsert = string.Concat(ss1);

                                        string[] ss2 = new string[6];
                                        ss2[0] = strInsert;
                                        ss2[1] = "<a href=\"";
                                        ss2[2] = m_WebMockupBaseFileName;
                                        ss2[3] = "_";
                                        ss2[4] = Convert.ToString(intCount - 1);
                                        ss2[5] = ".html\">Last</a>";
                                        strInsert = string.Concat(ss2);
                                    }

                                    // The navigation markup replaces only the placeholder, so any
                                    // text around it on the template line is kept.
                                    strInsert = strLine.Replace("[FIRST_LINK]", strInsert);
                                }
                                else
                                {
                                    // A line with no placeholder leaves strInsert empty, which
                                    // routes it to the verbatim write below.
                                    strInsert = string.Empty;
                                }

                                // If a replacement produces an empty string, the original template
                                // line is written instead.
                                if (!string.IsNullOrEmpty(strInsert))
                                {
                                    outSR.WriteLine(strInsert);
                                }
                                else
                                {
                                    outSR.WriteLine(strLine);
                                }
                            }
                        }
                        finally
                        {
                            if (outSR != null)
                            {
                                outSR.Dispose();
                            }
                        }
                    }

                    // The archive lists files directly inside the template folder when it exists,
                    // every file in the html folder (including pages left from earlier runs with
                    // more images), and the image paths exactly as given.
                    blnReturn = CreateZIPArchive(strOutputZip, (Directory.Exists(strTemplateFolder) ? Directory.GetFiles(strTemplateFolder) : new string[0]).Concat(Directory.GetFiles(Path.Combine(strOutputFolder, "html"))).Concat(imageFiles).ToArray());
                }
 
                catch (Exception ex)
                {
                    // Any exception from writing pages or zipping ends here. The result is false,
                    // an error title and a message containing the exception text go into
                    // Constants.Globals, and RecordError is called with the method name.
                    blnReturn = false;
                    Constants.Globals.strLastErrorTitle = "Create Web Page Mock Up";
                    Constants.Globals.strLastErrorMessage = "Sample file 01 missing while running Create Web Page Mock Up. " + ex;
                    RecordError(strFunctionName);
                }
            }

            return blnReturn;
        }
    }
}
