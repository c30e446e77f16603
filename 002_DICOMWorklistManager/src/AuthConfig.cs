/*
 * Empty authentication hook; Application_Start calls it, and it registers nothing.
 */
namespace DICOMWorklistManager
{
    public static class AuthConfig
    {
        public static void RegisterAuth()
        {
        }
    }
}
