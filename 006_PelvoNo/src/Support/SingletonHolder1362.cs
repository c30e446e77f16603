/*
 * Holds one shared Action<int> callback, so callers must check it for null before invoking it.
 */
using System;

namespace Support
{
	internal sealed class SingletonHolder1362
	{
		internal static Action<int> ProgressCallback;
	}
}
