using System.Resources;

namespace MomentumControlPanel.Properties
{
	/// <summary>
	/// The localized strings of the control panel, read from the assembly's resource
	/// "MomentumControlPanel.Properties.LocalizedStrings.resources". That resource is not part of
	/// this source, so a read throws MissingManifestResourceException.
	/// </summary>
	internal static class LocalizedStrings
	{
		static readonly ResourceManager Resources = new ResourceManager(typeof(LocalizedStrings).FullName, typeof(LocalizedStrings).Assembly);

		internal static string AppTitle
		{
			get { return Resources.GetString("AppTitle"); }
		}

		internal static string UnhandledException
		{
			get { return Resources.GetString("UnhandledException"); }
		}
	}
}
