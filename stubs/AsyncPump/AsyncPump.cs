// Stand-in for AsyncPump (namespace Microsoft.Threading), a helper that runs an asynchronous method
// to its end on the calling thread, with a single-threaded context for its continuations. The work is
// handed on to Nito.AsyncEx's AsyncContext, which does the same. A single file built into the DICOM
// service, which calls it.
using System;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace Microsoft.Threading
{
	public static class AsyncPump
	{
		/// <summary>
		/// Runs the method and waits for its task, returning its result.
		/// </summary>
		public static T Run<T>(Func<Task<T>> func)
		{
			return AsyncContext.Run(func);
		}
	}
}
