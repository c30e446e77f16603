using System.Collections.Generic;
using Microsoft.Win32;

namespace PelvoNo.Settings
{
	/// <summary>
	/// Registry names of Momentum's installation: its uninstall key and the entry that holds its
	/// install folder.
	/// </summary>
	public static class Strings
	{
		public const string RegKeyUninstallMomentum = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Momentum";
		public const string RegEntryUninstallMomentum = "InstallLocation";
	}

	public static class RegistryUtils
	{
		/// <summary>
		/// The string values of an entry read from the key and from its 32-bit copy under
		/// WOW6432Node, in that order; false when neither key is there.
		/// </summary>
		public static bool RegGetStringsValueIgnoreWOW6432(RegistryKey root, string subKey, string entry, out string[] values)
		{
			var found = new List<string>();
			bool keyFound = false;
			foreach (string path in new[] { subKey, subKey.Replace(@"SOFTWARE\", @"SOFTWARE\WOW6432Node\") })
			{
				using (RegistryKey key = root.OpenSubKey(path))
				{
					if (key == null)
						continue;
					keyFound = true;
					found.Add(key.GetValue(entry) as string);
				}
			}
			values = keyFound ? found.ToArray() : null;
			return keyFound;
		}
	}
}
