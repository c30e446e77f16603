using System.Web.Optimization;

namespace DICOMWorklistManager
{
    public class BundleConfig
    {
        public static void RegisterBundles(BundleCollection bundles)
        {
            // The site's stylesheet, which _Layout renders with Styles.Render.
            bundles.Add(new StyleBundle("~/Content/css").Include("~/Content/Site.css"));
        }
    }
}
