namespace PelvoNo.Properties
{
    /// <summary>
    /// The file names 006 gives its programs, as their names give them.
    /// </summary>
    public static class Resources
    {
        public const string RESOURCE_RIS_OPTR_ORDERS___PROVIDERS_fil = "RIS_OPTR_ORDERS - PROVIDERS.fil";
    }
}
