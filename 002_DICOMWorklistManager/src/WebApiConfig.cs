/*
 * Adds the single Web API route: api/{controller}/{id} with id optional, so api/items and
 * api/items/5 both reach the items controller.
 */
using System.Web.Http;

namespace DICOMWorklistManager
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
