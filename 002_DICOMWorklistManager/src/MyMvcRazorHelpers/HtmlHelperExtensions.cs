/*
 * Razor helpers that render a DateTime as date-only or 24-hour time-only text, without HTML
 * encoding.
 */
namespace MyMvcRazorHelpers
{
    using System;
    using System.Web.Mvc;

    public static class HtmlHelperExtensions
    {
        public static MvcHtmlString OnlyDateFormat(this HtmlHelper html, DateTime value)
        {
            // In a custom format "/" becomes the current culture's date separator, so under a
            // culture using "." this renders 05.03.2024 rather than 05/03/2024.
            return new MvcHtmlString(value.ToString("dd/MM/yyyy"));
        }
        public static MvcHtmlString OnlyTimeFormat(this HtmlHelper html, DateTime value)
        {
            return new MvcHtmlString(value.ToString("HH:mm:ss"));
        }
    }
}
