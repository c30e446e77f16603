/*
 * Holds one process-wide LicenseProgressEvent reference in a static field, which stays null until
 * some code assigns it.
 */
using PelvoNo.Licensing;

namespace Support
{
	internal sealed class SingletonHolder0162
	{
		internal static LicenseProgressEvent LicenseProgress;
	}
}
