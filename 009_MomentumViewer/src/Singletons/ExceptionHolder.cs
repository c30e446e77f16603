/*
 * Keeps one Exception reference in a static field shared across the app domain; it is null until
 * assigned.
 */
using System;

namespace Singletons
{
	internal sealed class ExceptionHolder
	{
		internal static Exception Error;
	}
}
