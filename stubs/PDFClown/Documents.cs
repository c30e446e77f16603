// Stand-in for PDF Clown (org.pdfclown), written from PelvoNo's calls: a document of pages that
// show images, written as a PDF file by PDFsharp.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace org.pdfclown.files
{
	public enum SerializationModeEnum
	{
		Standard = 0,
		Incremental = 1,
		Compact = 2
	}

	public class File
	{
		public File()
		{
			Document = new documents.Document();
		}

		public documents.Document Document { get; }

		/// <summary>
		/// Writes the document: each page at its size, each image at the place and size it was
		/// shown. The serialization mode does not change what PDFsharp writes.
		/// </summary>
		public void Save(string path, SerializationModeEnum mode)
		{
			using (var pdf = new PdfDocument())
			{
				documents.interchange.metadata.Information info = Document.Information;
				pdf.Info.Title = info.Title ?? string.Empty;
				pdf.Info.Author = info.Author ?? string.Empty;
				pdf.Info.Subject = info.Subject ?? string.Empty;
				pdf.Info.Keywords = info.Keywords ?? string.Empty;
				pdf.Info.Creator = info.Creator ?? string.Empty;
				if (info.CreationDate.HasValue)
					pdf.Info.CreationDate = info.CreationDate.Value;
				if (Document.ViewerPreferences != null)
					pdf.ViewerPreferences.DisplayDocTitle = Document.ViewerPreferences.DisplayDocTitle;
				foreach (documents.Page page in Document.Pages)
				{
					PdfPage pdfPage = pdf.AddPage();
					pdfPage.Width = XUnit.FromPoint(page.Size.Width);
					pdfPage.Height = XUnit.FromPoint(page.Size.Height);
					using (XGraphics gfx = XGraphics.FromPdfPage(pdfPage))
					{
						foreach (var shown in page.Shown)
						{
							using (var stream = new MemoryStream(shown.Item1.Data))
							using (XImage image = XImage.FromStream(stream))
							{
								gfx.DrawImage(image, shown.Item2.X, shown.Item2.Y, shown.Item2.Width, shown.Item2.Height);
							}
						}
					}
				}
				pdf.Save(path);
			}
		}
	}
}

namespace org.pdfclown.documents
{
	public class Document
	{
		public class ConfigurationImpl
		{
			public enum XRefModeEnum
			{
				Plain = 0,
				Compressed = 1
			}

			public XRefModeEnum XRefMode { get; set; }
		}

		public ConfigurationImpl Configuration { get; } = new ConfigurationImpl();
		public IList<Page> Pages { get; } = new List<Page>();
		public interaction.viewer.ViewerPreferences ViewerPreferences { get; set; }
		public interchange.metadata.Information Information { get; } = new interchange.metadata.Information();
	}

	public class Page
	{
		public Page(Document document, SizeF size)
		{
			Size = size;
		}

		public SizeF Size { get; }

		/// <summary>
		/// The images shown on the page, with the rectangle each fills.
		/// </summary>
		internal List<Tuple<contents.xObjects.XObject, RectangleF>> Shown { get; } = new List<Tuple<contents.xObjects.XObject, RectangleF>>();
	}

	/// <summary>
	/// Paper sizes in points (1/72 inch).
	/// </summary>
	public static class PageFormat
	{
		public enum SizeEnum
		{
			A0, A1, A2, A3, A4, A5, A6, Letter, Legal
		}

		public enum OrientationEnum
		{
			Portrait,
			Landscape
		}

		public static SizeF GetSize(SizeEnum size, OrientationEnum orientation)
		{
			SizeF portrait;
			switch (size)
			{
				case SizeEnum.Letter: portrait = new SizeF(612, 792); break;
				case SizeEnum.Legal: portrait = new SizeF(612, 1008); break;
				default:
					// A0 is 841 x 1189 mm; each next A size halves the longer side.
					double width = 841, height = 1189;
					for (int i = 0; i < (int)size; i++)
					{
						double half = Math.Floor(height / 2);
						height = width;
						width = half;
					}
					portrait = new SizeF((float)(width * 72 / 25.4), (float)(height * 72 / 25.4));
					break;
			}
			return orientation == OrientationEnum.Landscape ? new SizeF(portrait.Height, portrait.Width) : portrait;
		}
	}
}

namespace org.pdfclown.documents.interaction.viewer
{
	public class ViewerPreferences
	{
		public ViewerPreferences(Document document)
		{
		}

		public bool DisplayDocTitle { get; set; }
	}
}

namespace org.pdfclown.documents.interchange.metadata
{
	public class Information
	{
		public string Creator { get; set; }
		public string Author { get; set; }
		public string Title { get; set; }
		public string Subject { get; set; }
		public string Keywords { get; set; }
		public DateTime? CreationDate { get; set; }

		public void Clear()
		{
			Creator = Author = Title = Subject = Keywords = null;
			CreationDate = null;
		}
	}
}

namespace org.pdfclown.documents.contents.objects
{
	public class LocalGraphicsState
	{
	}
}

namespace org.pdfclown.documents.contents.xObjects
{
	/// <summary>
	/// An image placed in a document: its bytes and its size in points (one point a pixel).
	/// </summary>
	public class XObject
	{
		internal XObject(Document document, byte[] data, SizeF size)
		{
			Document = document;
			Data = data;
			Size = size;
		}

		internal Document Document { get; private set; }
		internal byte[] Data { get; }
		public SizeF Size { get; }

		/// <summary>
		/// Detaches the image from its document; false when it was already detached.
		/// </summary>
		public bool Delete()
		{
			bool attached = Document != null;
			Document = null;
			return attached;
		}
	}
}

namespace org.pdfclown.documents.contents.entities
{
	public class Image
	{
		readonly byte[] _Data;
		readonly SizeF _Size;

		Image(byte[] data)
		{
			_Data = data;
			using (var stream = new MemoryStream(data))
			using (var bitmap = System.Drawing.Image.FromStream(stream))
				_Size = new SizeF(bitmap.Width, bitmap.Height);
		}

		/// <summary>
		/// An image file (JPEG, PNG, BMP...); null when it can't be read as one.
		/// </summary>
		public static Image Get(string path) => Get(System.IO.File.ReadAllBytes(path));

		public static Image Get(Stream stream)
		{
			using (var copy = new MemoryStream())
			{
				stream.CopyTo(copy);
				return Get(copy.ToArray());
			}
		}

		static Image Get(byte[] data)
		{
			try
			{
				return new Image(data);
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		public xObjects.XObject ToXObject(Document document) => new xObjects.XObject(document, _Data, _Size);
	}
}

namespace org.pdfclown.documents.contents.composition
{
	/// <summary>
	/// Places content on a page (top-left origin, points).
	/// </summary>
	public class PrimitiveComposer
	{
		readonly Page _Page;

		public PrimitiveComposer(Page page)
		{
			_Page = page;
		}

		public objects.LocalGraphicsState BeginLocalState() => new objects.LocalGraphicsState();

		public void ShowXObject(xObjects.XObject xObject, PointF location, SizeF size)
		{
			_Page.Shown.Add(Tuple.Create(xObject, new RectangleF(location, size)));
		}

		public void End()
		{
		}

		public void Flush()
		{
		}
	}
}
