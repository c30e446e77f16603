/*
 * Adds HandleErrorAttribute to the global MVC filters so unhandled action exceptions pass through
 * it.
 */
using System.Web;
using System.Web.Mvc;

namespace DICOMWorklistManager
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
