/*
 * Holds one shared WebResponse in a static field, which is null until it is set.
 */
using System.Net;

namespace Support
{
	internal sealed class SingletonHolder0592
	{
		internal static WebResponse Response;
	}
}
