/*
 * Keeps one shared Thread reference in a static field, which is null until it is set.
 */
using System.Threading;

namespace Support
{
	internal sealed class SingletonHolder0282
	{
		internal static Thread WorkerThread;
	}
}
