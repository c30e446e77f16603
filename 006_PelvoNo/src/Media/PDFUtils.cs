/*
 * Builds PDF documents with the PDF Clown library: it creates a file, adds pages sized from a page
 * format or from explicit dimensions, draws images scaled to fit a box, measures images, fills
 * document metadata and saves. Enum values are not written as literals: they are integers read
 * from EmbeddedData at fixed offsets, including the cross-reference mode, default page size and
 * orientation, serialization modes and both paper-size mappings. The usual order is begin to
 * create the file, INTERNAL_newPage for each page, INTERNAL_drawImage to paint onto a page, then
 * INTERNAL_SaveFile, which runs DocInfo before serializing. Drawing, measuring and saving catch
 * their own exceptions and log them instead of rethrowing.
 */
using System;
using IO = org.pdfclown.files;
using PdfImage = org.pdfclown.documents.contents.entities.Image;
using System.Drawing;
using org.pdfclown.documents.contents.entities;
using org.pdfclown.documents.contents.composition;
using org.pdfclown.documents.contents.xObjects;
using org.pdfclown.documents;
using System.IO;
using Support;

namespace PelvoNo.Media
{
    /// <summary>
    /// Holds no per-document state: every PDF operation receives the file, document or page it
    /// works on as a parameter or creates it through an out parameter.
    /// </summary>
    public class PDFUtils
    {
        public string TempDir = string.Empty;        
                
        public PDFUtils() { }

        /// <summary>
        /// Maps an integer paper-size index to a PdfSharp.PageSize through paired EmbeddedData
        /// entries: each else-if compares the index with the integer at one offset and, on a match,
        /// takes the value at the offset four bytes later (for example 24364 is tested and 24368 is
        /// returned). Entries are tried in ascending offset order and the first match wins, so if
        /// two entries hold the same index the later branch is never reached.
        /// </summary>
        public PdfSharp.PageSize GetPaperSize(int iPaperSizeIndex)
        {
            // This starting value is always replaced, because the chain below ends in an
            // unconditional else; it only ensures the variable is definitely assigned.
            PdfSharp.PageSize enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24356);


            // Index 0 is compared with a literal rather than a table entry, so it is resolved
            // before any lookup is read.
            if (iPaperSizeIndex == 0)
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24360);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24364))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24368);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24372))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24376);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24380))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24384);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24388))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24392);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24396))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24400);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24404))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24408);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24412))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24416);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24420))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24424);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24428))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24432);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24436))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24440);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24444))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24448);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24452))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24456);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24460))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24464);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24468))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24472);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24476))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24480);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24484))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24488);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24492))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24496);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24500))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24504);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24508))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24512);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24516))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24520);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24524))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24528);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24532))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24536);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24540))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24544);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24548))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24552);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24556))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24560);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24564))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24568);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24572))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24576);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24580))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24584);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24588))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24592);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24596))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24600);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24604))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24608);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24612))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24616);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24620))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24624);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24628))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24632);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24636))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24640);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24644))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24648);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24652))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24656);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24660))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24664);
            }
            else if (iPaperSizeIndex == EmbeddedData.ReadInt32(24668))
            {
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24672);
            }
            else
            {
                // Any index matching neither 0 nor any table entry, negative values included, ends
                // here and gets a single fallback size.
                enPaperSize = (PdfSharp.PageSize)EmbeddedData.ReadInt32(24676);
            }                        

            return enPaperSize;
        }

        /// <summary>
        /// Creates a new, empty PDF Clown file and hands it to the caller through the out
        /// parameter; the caller adds pages to file.Document and later passes the same file to
        /// INTERNAL_SaveFile.
        /// </summary>
        void begin(out IO::File file)
        {
            file = new IO::File();

            org.pdfclown.documents.Document doc = file.Document;            

            // The cross-reference mode is set on the document configuration immediately after
            // creation, so it applies when the file is later serialized.
            doc.Configuration.XRefMode = (org.pdfclown.documents.Document.ConfigurationImpl.XRefModeEnum)EmbeddedData.ReadInt32(27308);
        }

        /// <summary>
        /// Appends one page to doc and returns it through page. An explicit dimension takes
        /// priority and size and orientation are then ignored; otherwise size and orientation fall
        /// back to their EmbeddedData defaults independently, so a call with a size but a null
        /// orientation gets that size in the default orientation.
        /// </summary>
        void INTERNAL_newPage(org.pdfclown.files.File file, org.pdfclown.documents.Document doc, PageFormat.SizeEnum? size, PageFormat.OrientationEnum? orientation, System.Drawing.SizeF? dimension, out org.pdfclown.documents.Page page)
        {
            System.Drawing.SizeF pageSize;

            if (dimension.HasValue)
                pageSize = dimension.Value;
            else
            {
                PageFormat.SizeEnum sizeValue = size.HasValue ? size.Value : (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27312);
                PageFormat.OrientationEnum orientationValue = orientation.HasValue ? orientation.Value : (PageFormat.OrientationEnum)EmbeddedData.ReadInt32(27316);

                // PageFormat.GetSize turns the named format and orientation into the width and
                // height used for the new page.
                pageSize = PageFormat.GetSize(sizeValue, orientationValue);
            }

            page = new org.pdfclown.documents.Page(doc, pageSize); // Instantiates a new page.
            // Constructing the Page does not put it in the document; it is part of the output only
            // after this Add, which places it after any pages already present.
            doc.Pages.Add(page);
        }

        /// <summary>
        /// Loads an image from a file path, converts it into an XObject owned by doc and draws it
        /// on page at point (the origin when null), fitted into size (the whole page when null).
        /// Returns true when an exception occurred, false on success; xobj stays null if the
        /// failure happens before the conversion.
        /// </summary>
        private bool INTERNAL_drawImage(org.pdfclown.documents.Document doc, org.pdfclown.documents.Page page, System.Drawing.PointF? point, System.Drawing.SizeF? size, string imageFile, out XObject xobj)
        {
            bool bGotException = false;
            xobj = null;
            PrimitiveComposer composer = new PrimitiveComposer(page);            
            // Opens a local graphics state so drawing changes made here stay inside this block; it
            // is closed by composer.End after the try/catch.
            org.pdfclown.documents.contents.objects.LocalGraphicsState state = composer.BeginLocalState();

            try
            {
                PdfImage img = PdfImage.Get(imageFile);
                // The XObject is registered in doc, so it will be part of the saved file once
                // ShowXObject refers to it.
                xobj = img.ToXObject(doc);

                PointF p; // Composition anchor.
                if (point.HasValue)
                {
                    p = point.Value;
                }
                else
                {
                    p = new PointF(0, 0);
                }

                SizeF s; // Size of the image.
                if (size.HasValue)
                {
                    s = size.Value;
                }
                else
                {
                    // With no target size, the page dimensions are the bounding box, so the image
                    // is scaled to fit the whole page.
                    SizeF f = page.Size;
                    s = f;
                }

                // Optimal scaling detection (it keeps image original proportions).
                SizeF normalizedSize;
                // xobj.Size is the image's own size; the fitted result written to normalizedSize,
                // not s, is the size actually drawn.
                MediaUtils.GetResizedDimensions(xobj.Size, s, out normalizedSize);

                composer.ShowXObject(
                          xobj, // Image instance.
                          p,
                          normalizedSize // Final size.
                        );
            }
            catch (Exception ex)
            {
                bGotException = true;
                Logging.Common.Log("Exception occurred in INTERNAL_drawImage", ex.ToString());
            }

            // End and Flush run on both the success and the exception path, so the local state
            // opened above is always closed and the composer's content is flushed to the page even
            // after a failed load.
            composer.End();
            composer.Flush();

            // The flag is true only when the catch block ran.
            return bGotException;
        }

        /// <summary>
        /// Same flow as the file-path overload but reads the image from a stream, which is left
        /// open for the caller. The difference is the default position: with no point the image is
        /// centred on the page, so the fitted size must be computed before the anchor.
        /// </summary>
        private bool INTERNAL_drawImage(org.pdfclown.documents.Document doc, org.pdfclown.documents.Page page, System.Drawing.PointF? point, System.Drawing.SizeF? size, System.IO.Stream uploaded, out XObject xobj)
        {
            bool fail = false;
            xobj = null;
            PrimitiveComposer composer = new PrimitiveComposer(page);
            org.pdfclown.documents.contents.objects.LocalGraphicsState state = composer.BeginLocalState();

            try
            {

                PdfImage img = PdfImage.Get(uploaded);
                xobj = img.ToXObject(doc);

                // Proportion...
                SizeF s;

                if (size.HasValue)
                {
                    s = size.Value;
                }
                else
                {
                    SizeF f = page.Size;
                    s = f;
                }

                SizeF s2;
                // s2 is the image size fitted into the target box; it drives both the drawn size
                // and the centring below.
                MediaUtils.GetResizedDimensions(xobj.Size, s, out s2);
                
                PointF p;
                if (point.HasValue)
                {
                    p = point.Value;
                }
                else
                {
                    // Centres the fitted image: for a 600 x 800 page and a fitted size of 400 x
                    // 300, the anchor is (600/2 - 400/2, 800/2 - 300/2) = (100, 250).
                    p = new PointF(
                        (float)(page.Size.Width / 2 - s2.Width / 2),
                        (float)(page.Size.Height / 2 - s2.Height / 2));
                }

                composer.ShowXObject(
                        xobj, // Image instance.
                        p,
                        s2 // Final size.
                   );
            }
            catch (Exception ex)
            {
                fail = true;
                Logging.Common.Log("Exception occurred in INTERNAL_drawImage", ex.ToString());
            }

            composer.End();
            composer.Flush();

            // true means the image could not be loaded or drawn and the exception was logged.
            return fail;
        }

        /// <summary>
        /// Reports an image file's own size, as the size of a temporary XObject created in doc and
        /// then deleted so that only the measurement remains. A null image yields 100 x 20 with a
        /// false result; an exception yields 260 x 200 and a true result, so size is always
        /// assigned and callers can still lay out using the fallback.
        /// </summary>
        private bool GetImageSizeWithScaling(org.pdfclown.documents.Document doc, string imageFile, out System.Drawing.SizeF size)
        {
            bool fail = false;

            try
            {
                PdfImage img = PdfImage.Get(imageFile);

                if (img != null)
                {
                    XObject xobj = img.ToXObject(doc);
                    // The size is copied into a new SizeF before Delete removes the XObject, so
                    // the value remains usable afterwards.
                    size = new System.Drawing.SizeF(xobj.Size);
                    //cleanup
                    bool bDone = xobj.Delete();
                }
                else
                    size = new System.Drawing.SizeF(100, 20);

            }
            catch (Exception ex)
            {
                size = new System.Drawing.SizeF(260, 200);
                fail = true;
                Logging.Common.Log("Exception occurred in INTERNAL_Get_ImageSizeWithScaling", ex.ToString());
            }

            return fail;
        }
        /// <summary>
        /// Stream counterpart of the file-path measurement: same temporary XObject, same deletion,
        /// and the same fallback sizes of 100 x 20 for a null image and 260 x 200 with a true
        /// result on an exception; the stream is not closed here.
        /// </summary>
        private bool GetImageSizeWithScaling(org.pdfclown.documents.Document doc, Stream uploaded, out System.Drawing.SizeF size)
        {
            bool bGotException = false;
            try
            {
                PdfImage img = PdfImage.Get(uploaded);

                if (img != null)
                {
                    XObject xobj = img.ToXObject(doc);
                    size = new System.Drawing.SizeF(xobj.Size);
                    //cleanup
                    bool bDone = xobj.Delete();
                }
                else
                    size = new System.Drawing.SizeF(100, 20);

            }
            catch (Exception ex)
            {
                size = new System.Drawing.SizeF(260, 200);
                bGotException = true;
                Logging.Common.Log("Exception occurred in INTERNAL_Get_ImageSizeWithScaling", ex.ToString());
            }

            return bGotException;
        }

        /// <summary>
        /// Replaces the document information dictionary and asks viewers to show the document title
        /// in the window instead of the file name. Only a null author skips everything; an empty
        /// string, the default in both save methods, still rewrites the metadata.
        /// </summary>
        void DocInfo(org.pdfclown.documents.Document doc, string author, string keywords, string subject)
        {
            if (author == null) return; //Exit if no author

            org.pdfclown.documents.interaction.viewer.ViewerPreferences preferences = new org.pdfclown.documents.interaction.viewer.ViewerPreferences(doc); 
            // A fresh ViewerPreferences object is installed, so any viewer preferences already set
            // on the document are discarded rather than merged.
            doc.ViewerPreferences = preferences;
            preferences.DisplayDocTitle = true;
            

            org.pdfclown.documents.interchange.metadata.Information info = doc.Information; // Document information dictionary.
            // Clearing first means no earlier information entries survive; only the fields set
            // below are written.
            info.Clear();
            info.Creator = "MomentumGuardian";
            // The creation date is the local time when this method runs, so it is reset on every
            // save.
            info.CreationDate = DateTime.Now;
            info.Author = "MomentumGuardian";
            info.Title = author;
            info.Subject = keywords;
            info.Keywords = subject;
        }

        /// <summary>
        /// Writes metadata through DocInfo with a fixed subject argument, then saves to path with a
        /// serialization mode read from EmbeddedData. Returns true if saving threw, after logging
        /// the path and exception; metadata is applied even when the save then fails.
        /// </summary>
        bool INTERNAL_SaveFile(org.pdfclown.files.File file, string path, string author = "", string keywords = "")
        {
            bool fail = false;
            org.pdfclown.documents.Document doc = file.Document;

            // Metadata must be set before Save, because only what is in the document at
            // serialization time is written.
            DocInfo(doc, author, keywords, "AlraTec");

            try
            {
                file.Save(path, (IO.SerializationModeEnum)EmbeddedData.ReadInt32(27408)); //Serialize the PDF file
            }
            catch (Exception ex)
            {
                fail = true;
                Logging.Common.Log("Catching exception when trying to save PDF file '", path + "'" + ex.ToString());
            }

            return fail;
        }

        /// <summary>
        /// Saves with caller-chosen metadata and an optional serialization mode, falling back to an
        /// EmbeddedData default when the mode is null. A save exception is logged and not rethrown,
        /// and fileName is returned in either case, so the return value does not show whether the
        /// file was written.
        /// </summary>
        string INTERNAL_SaveFile(org.pdfclown.files.File file, string fileName, IO.SerializationModeEnum? serializationMode, string author = "", string keywords = "", string subject = "")
        {
            DocInfo(file.Document, author, keywords, subject);

            if (serializationMode == null)
                serializationMode = (IO.SerializationModeEnum)EmbeddedData.ReadInt32(27416);
            try
            {
                // serializationMode is non-null here because the null case was replaced just
                // above.
                file.Save(fileName, serializationMode.Value);
            }
            catch (Exception ex)
            {
                Logging.Common.Log("Catching exception when trying to save PDF file '", fileName + "'" + ex.ToString());
            }

            return fileName;
        }


        /// <summary>
        /// Converts a PdfSharp.PageSize into PDF Clown's PageFormat.SizeEnum using the same
        /// paired-entry scheme as GetPaperSize: the enum's integer value is compared with the entry
        /// at one offset and the result is read four bytes later (27420 tested, 27424 returned).
        /// The first match in ascending offset order wins.
        /// </summary>
        org.pdfclown.documents.PageFormat.SizeEnum INTERNAL_CastPageSizeEnum(PdfSharp.PageSize size)
        {            
            PageFormat.SizeEnum pagesize;

            if ((int)size == EmbeddedData.ReadInt32(27420))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27424); 
            }
            else if ((int)size == EmbeddedData.ReadInt32(27428))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27432);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27436))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27440);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27444))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27448);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27452))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27456);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27460))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27464);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27468))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27472);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27476))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27480);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27484))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27488);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27492))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27496);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27500))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27504);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27508))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27512);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27516))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27520);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27524))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27528);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27532))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27536);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27540))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27544);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27548))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27552);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27556))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27560);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27564))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27568);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27572))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27576);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27580))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27584);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27588))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27592);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27596))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27600);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27604))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27608);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27612))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27616);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27620))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27624);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27628))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27632);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27636))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27640);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27644))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27648);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27652))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27656);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27660))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27664);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27668))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27672);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27676))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27680);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27684))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27688);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27692))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27696);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27700))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27704);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27708))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27712);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27716))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27720);
            }
            else if ((int)size == EmbeddedData.ReadInt32(27724))
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27728);
            }
            else if (size == PdfSharp.PageSize.Undefined)
            {
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27732);
            }
            else
            {
                // Any size matched neither by the table nor by Undefined maps to one fallback
                // format rather than raising an error.
                pagesize = (PageFormat.SizeEnum)EmbeddedData.ReadInt32(27736);
            }

            // pagesize is assigned on every path because the chain ends in an unconditional else.
            return pagesize;
        }
    }
}
