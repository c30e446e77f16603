using System.Resources;

namespace Local.Strings.Surgery.Localization
{
    /// <summary>
    /// The localized strings of PelvoNo, read from the assembly's resource
    /// "Local.Strings.Surgery.Localization.StringTable.resources". That resource is not part of
    /// this source, so a read throws MissingManifestResourceException.
    /// </summary>
    internal static class StringTable
    {
        static readonly ResourceManager Resources = new ResourceManager(typeof(StringTable).FullName, typeof(StringTable).Assembly);

        internal static string UnknownErrorCaption
        {
            get { return Resources.GetString("UnknownErrorCaption"); }
        }
    }
}
