/*
 * Holds one shared PdfSharp XGraphics instance in a static field, which is null until it is
 * assigned.
 */
namespace Support
{
	internal sealed class SingletonHolder151
	{
		internal static PdfSharp.Drawing.XGraphics Canvas;
	}
}
