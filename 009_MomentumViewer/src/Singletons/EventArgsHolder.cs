/*
 * Keeps one EventArgs reference in a static field shared across the app domain; it is null until
 * assigned.
 */
using System;
using System.Windows.Forms;
using PelvoNo;

namespace Singletons
{
	internal sealed class EventArgsHolder
	{
		internal static EventArgs Args;
	}
}
